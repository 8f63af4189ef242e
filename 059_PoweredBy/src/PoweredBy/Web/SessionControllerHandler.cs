/*
 * Web API controller handler that, through IRequiresSessionState, gets read-write ASP.NET session
 * state for the requests it serves.
 */
using System.Web;
using System.Web.Http.WebHost;
using System.Web.Routing;
using System.Web.SessionState;

namespace PoweredBy.Web
{
    internal sealed class SessionControllerHandler : HttpControllerHandler, IRequiresSessionState
    {
        public SessionControllerHandler(RouteData e) : base(e)
        {
        }
    }
}
