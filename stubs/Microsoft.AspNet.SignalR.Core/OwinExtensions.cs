// Stand-in for Microsoft.AspNet.SignalR.Core: MapSignalR and the endpoint it maps under ~/signalr
// (System.Web routing): signalr/connect?hub=H (or connectionId=C to reconnect) opens a connection and
// calls the hub's OnConnected/OnReconnected, signalr/poll?connectionId=C returns the queued messages
// as a JSON array {"M": [...]}, signalr/abort?connectionId=C calls OnDisconnected and closes it.
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Routing;
using Microsoft.AspNet.SignalR;

namespace Owin
{
    public static class OwinExtensions
    {
        public static IAppBuilder MapSignalR(this IAppBuilder builder) => builder.MapSignalR("/signalr");

        public static IAppBuilder MapSignalR(this IAppBuilder builder, string path)
        {
            var url = path.Trim('/');
            lock (RouteTable.Routes)
            {
                if (RouteTable.Routes[url] == null)
                    RouteTable.Routes.Insert(0, new Route(url + "/{action}", new SignalRRouteHandler()) { DataTokens = new RouteValueDictionary { ["RouteName"] = url } });
            }
            builder.Properties["signalr.path"] = "/" + url;
            return builder;
        }
    }

    internal sealed class SignalRRouteHandler : IRouteHandler
    {
        public IHttpHandler GetHttpHandler(RequestContext requestContext) => new SignalRHandler((string)requestContext.RouteData.Values["action"]);
    }

    internal sealed class SignalRHandler : IHttpHandler
    {
        private readonly string _action;

        public SignalRHandler(string action)
        {
            _action = action;
        }

        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            var request = context.Request;
            var response = context.Response;
            response.ContentType = "application/json";
            var connectionId = request.QueryString["connectionId"];
            var hubName = request.QueryString["hub"];
            switch ((_action ?? string.Empty).ToLowerInvariant())
            {
                case "connect":
                    var reconnect = !string.IsNullOrEmpty(connectionId) && MessageStore.IsOpen(connectionId);
                    if (!reconnect) connectionId = Guid.NewGuid().ToString();
                    MessageStore.Open(connectionId);
                    RunHub(hubName, connectionId, context, hub => reconnect ? hub.OnReconnected() : hub.OnConnected());
                    response.Write("{\"ConnectionId\":\"" + connectionId + "\"}");
                    break;
                case "poll":
                    if (string.IsNullOrEmpty(connectionId) || !MessageStore.IsOpen(connectionId)) { response.StatusCode = 404; return; }
                    response.Write("{\"M\":[" + string.Join(",", MessageStore.Drain(connectionId)) + "]}");
                    break;
                case "abort":
                    if (!string.IsNullOrEmpty(connectionId))
                    {
                        RunHub(hubName, connectionId, context, hub => hub.OnDisconnected(true));
                        MessageStore.Close(connectionId);
                    }
                    response.Write("{}");
                    break;
                default:
                    response.StatusCode = 404;
                    break;
            }
        }

        private static void RunHub(string hubName, string connectionId, HttpContext context, Func<IHub, System.Threading.Tasks.Task> call)
        {
            var hubType = FindHub(hubName);
            if (hubType == null) return;
            using (var hub = (IHub)(GlobalHost.DependencyResolver.GetService(hubType) ?? Activator.CreateInstance(hubType)))
            {
                hub.Context = new HubCallerContext(connectionId, context.User,
                    new NameValueCollectionWrapper(context.Request.Headers), new NameValueCollectionWrapper(context.Request.QueryString));
                hub.Clients = (IHubConnectionContext<dynamic>)new HubConnectionContext(hubType.Name, connectionId);
                call(hub).Wait();
            }
        }

        /// <summary>The hub class named hubName (any hub when only one is loaded and no name is given).</summary>
        private static Type FindHub(string hubName)
        {
            var hubs = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            }).Where(t => typeof(IHub).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            if (string.IsNullOrEmpty(hubName)) return hubs.Count == 1 ? hubs[0] : null;
            return hubs.FirstOrDefault(t => string.Equals(t.Name, hubName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
