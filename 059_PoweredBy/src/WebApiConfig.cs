/*
 * Configures Web API at startup. It registers the user-context and anti-forgery filters globally
 * and removes the XML formatter. JSON output is set to camelCase property names, with null values
 * omitted and EnumStringConverter added, and one more supported media type is accepted. Attribute
 * routes are mapped first, then one route in the ASP.NET route table with a session route handler,
 * then a conventional Web API route.
 */
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

internal static class WebApiConfig
{
    public static void Register(HttpConfiguration config)
    {
        config.Filters.Add(new UserContextFilter());
        config.Filters.Add(new ValidateAntiForgeryAttribute());

        var formatters = GlobalConfiguration.Configuration.Formatters;
        // With XML removed, content negotiation for GlobalConfiguration can only pick the
        // remaining formatters such as JSON.
        formatters.Remove(formatters.XmlFormatter);

        config.Formatters.JsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        config.Formatters.JsonFormatter.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
        config.Formatters.JsonFormatter.SerializerSettings.Converters.Add(new EnumStringConverter());
        config.Formatters.JsonFormatter.SupportedMediaTypes.Add(MediaTypeHeaderValue.Parse(StringResolver.ResolveString(-755254043)));

        config.MapHttpAttributeRoutes();

        // Registered in RouteTable directly so it can carry SessionRouteHandler; its defaults fix
        // the controller.
        RouteTable.Routes.MapHttpRoute(
            StringResolver.ResolveString(-755254072),
            StringResolver.ResolveString(-755254099),
            new { controller = StringResolver.ResolveString(-755254136) }).RouteHandler = new SessionRouteHandler();

        // Here id may be omitted from the URL.
        config.Routes.MapHttpRoute(
            StringResolver.ResolveString(-755254128),
            StringResolver.ResolveString(-755253889),
            new { id = RouteParameter.Optional });
    }
}
