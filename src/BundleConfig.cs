/*
 * Registers the site's script and style bundles, then turns bundling and minification on whatever
 * the debug setting is.
 */
using System.Web;
using System.Web.Optimization;

namespace DrateVex
{
    public class BundleConfig
    {
        // For more information on bundling, visit https://go.microsoft.com/fwlink/?LinkId=301862
        public static void RegisterBundles(BundleCollection bundles)
        {
            // Each wildcard pattern pulls in every matching file under Web/Scripts, and {version}
            // picks the versioned jQuery file.
            bundles.Add(new ScriptBundle("~/bundles/common").Include(
                        "~/Web/Scripts/jquery-{version}.js",
                        "~/Web/Scripts/modernizr-*",
                        "~/Web/Scripts/bootstrap*",
                        "~/Web/Scripts/app*"));

            bundles.Add(new ScriptBundle("~/bundles/jqueryval").Include(
                        "~/Web/Scripts/jquery.validate*"));

            bundles.Add(new StyleBundle("~/Web/Content/css").Include(
                      "~/Web/Content/bootstrap/bootstrap.min.css",
                      "~/Web/Content/Site.css"
                      ));

            // Setting this here overrides debug compilation, so pages always get the combined,
            // minified files.
            BundleTable.EnableOptimizations = true;
        }
    }
}
