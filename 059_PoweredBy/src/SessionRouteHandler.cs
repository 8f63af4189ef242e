/*
 * Route handler that creates a fresh SessionControllerHandler per request and passes it the
 * matched route's RouteData.
 */
using System.Web;
using System.Web.Routing;

internal sealed class SessionRouteHandler : System.Web.Routing.IRouteHandler
{
    public SessionRouteHandler()
    {
    }

    System.Web.IHttpHandler System.Web.Routing.IRouteHandler.GetHttpHandler(System.Web.Routing.RequestContext requestContext)
    {
        return new PoweredBy.Web.SessionControllerHandler(requestContext.RouteData);
    }
}
