/*
 * Registers MVC routes at startup: one ignore rule, then two named routes with default controller,
 * action and id values. Every route name, URL pattern and default is looked up through
 * StringResolver.ResolveString. Routes are matched in the order they are added, so the first
 * mapped route wins wherever both would match.
 */
using System.Web.Mvc;
using System.Web.Routing;

internal sealed class RouteConfig
{
    public static void RegisterRoutes(RouteCollection routes)
    {
        // The ignore rule is added before any route, so matching URLs never reach a controller.
        routes.IgnoreRoute(StringResolver.ResolveString(-755257299));

        routes.MapRoute(
            StringResolver.ResolveString(-755257332),
            StringResolver.ResolveString(-755257320),
            new
            {
                controller = StringResolver.ResolveString(-755257099),
                action = StringResolver.ResolveString(-755257146),
                id = StringResolver.ResolveString(-755257126)
            });

        // Unlike the first route, id defaults to UrlParameter.Optional, so URLs without an id
        // still match.
        routes.MapRoute(
            StringResolver.ResolveString(-755257169),
            StringResolver.ResolveString(-755257183),
            new
            {
                controller = StringResolver.ResolveString(-755329778),
                action = StringResolver.ResolveString(-755329734),
                Id = UrlParameter.Optional
            });
    }
}
