// Stand-in for System.Web.Optimization (Microsoft.AspNet.Web.Optimization, not served by the registry),
// written from the program's callers (src/BundleConfig.cs and the Razor views): bundles are lists of
// "~/" files, rendered as one tag per file. No combining, no minification.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Hosting;

namespace System.Web.Optimization
{
    public class Bundle
    {
        readonly List<string> includes = new List<string>();
        readonly string extension;

        public Bundle(string virtualPath) : this(virtualPath, null) { }

        protected Bundle(string virtualPath, string extension)
        {
            Path = virtualPath;
            this.extension = extension;
        }

        public string Path { get; private set; }

        public virtual Bundle Include(params string[] virtualPaths)
        {
            includes.AddRange(virtualPaths);
            return this;
        }

        // The files of the bundle, "{version}" and "*" expanded against the disk; missing files are left out.
        internal IEnumerable<string> Files()
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var include in includes)
                foreach (var file in Expand(include))
                    if (seen.Add(file))
                        yield return file;
        }

        IEnumerable<string> Expand(string include)
        {
            int slash = include.LastIndexOf('/');
            string dir = include.Substring(0, slash + 1), name = include.Substring(slash + 1);
            string physicalDir = MapPath(dir);
            if (physicalDir == null || !Directory.Exists(physicalDir))
                return Enumerable.Empty<string>();
            if (name.IndexOf('*') < 0 && name.IndexOf("{version}", StringComparison.Ordinal) < 0)
                return File.Exists(System.IO.Path.Combine(physicalDir, name)) ? new[] { include } : Enumerable.Empty<string>();

            var pattern = new Regex("^" + Regex.Escape(name).Replace(@"\*", ".*")
                .Replace(@"\{version}", @"\d+(\.\d+){1,3}") + "$", RegexOptions.IgnoreCase);
            var names = Directory.GetFiles(physicalDir).Select(f => System.IO.Path.GetFileName(f))
                .Where(n => pattern.IsMatch(n)
                    && (extension == null || n.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                    && !n.EndsWith(".map") && !n.Contains("-vsdoc.") && !n.Contains(".intellisense."))
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
            // Of "x.js" and "x.min.js" keep one: the minified file when optimizations are on.
            var all = new HashSet<string>(names);
            names.RemoveAll(n => BundleTable.EnableOptimizations
                ? all.Contains(Regex.Replace(n, @"(\.[^.]+)$", ".min$1"))
                : n.Contains(".min.") && all.Contains(n.Replace(".min.", ".")));
            return names.Select(n => dir + n);
        }

        // "~/dir/" to the folder on disk (Mono's HostingEnvironment.MapPath needs a request; this does not).
        static string MapPath(string virtualDir)
        {
            if (!virtualDir.StartsWith("~/"))
                return null;
            string root = HostingEnvironment.IsHosted ? HostingEnvironment.ApplicationPhysicalPath : AppDomain.CurrentDomain.BaseDirectory;
            return System.IO.Path.Combine(root, virtualDir.Substring(2));
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath, ".js") { }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath, ".css") { }
    }

    public class BundleCollection : IEnumerable<Bundle>
    {
        readonly List<Bundle> bundles = new List<Bundle>();

        public void Add(Bundle bundle)
        {
            bundles.RemoveAll(b => string.Equals(b.Path, bundle.Path, StringComparison.OrdinalIgnoreCase));
            bundles.Add(bundle);
        }

        public Bundle GetBundleFor(string virtualPath)
        {
            return bundles.FirstOrDefault(b => string.Equals(b.Path, virtualPath, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<Bundle> GetEnumerator() { return bundles.GetEnumerator(); }
        Collections.IEnumerator Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static class BundleTable
    {
        static readonly BundleCollection bundles = new BundleCollection();

        public static BundleCollection Bundles { get { return bundles; } }

        // Kept for BundleConfig; here it only chooses "x.min.js" over "x.js" when a wildcard matches both.
        public static bool EnableOptimizations { get; set; }
    }

    static class TagRenderer
    {
        // One tag per file of each named bundle; a path that is not a bundle is rendered as given.
        internal static IHtmlString Render(string format, string[] paths)
        {
            var html = new StringBuilder();
            foreach (var path in paths)
            {
                var bundle = BundleTable.Bundles.GetBundleFor(path);
                // With BundleTable.EnableOptimizations on, the library renders one tag for the
                // bundle's own versioned URL; this stub still renders one tag per file, whatever
                // that setting is.
                foreach (var file in bundle != null ? bundle.Files() : new[] { path })
                    html.AppendFormat(format, HttpUtility.HtmlAttributeEncode(ToUrl(file))).Append("\r\n");
            }
            return new HtmlString(html.ToString());
        }

        static string ToUrl(string path)
        {
            if (!path.StartsWith("~"))
                return path;
            return HostingEnvironment.IsHosted ? VirtualPathUtility.ToAbsolute(path) : path.Substring(1);
        }
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths)
        {
            return TagRenderer.Render("<script src=\"{0}\"></script>", paths);
        }
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] paths)
        {
            return TagRenderer.Render("<link href=\"{0}\" rel=\"stylesheet\"/>", paths);
        }
    }
}
