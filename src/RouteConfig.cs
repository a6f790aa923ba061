using System.Web.Mvc;
using System.Web.Routing;

namespace DrateVex
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Requests for .axd and .asmx handlers bypass MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.IgnoreRoute("{resource}.asmx/{*pathInfo}");
            // The empty root URL is excluded from routing.
            routes.IgnoreRoute("");

            // There is no controller default, so every URL must name a controller. The action
            // defaults to Index.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { action = "Index", id = UrlParameter.Optional }
            );

        }
    }
}
