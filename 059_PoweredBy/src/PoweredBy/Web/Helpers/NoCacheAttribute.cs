using System.Net.Http.Headers;
using System.Web.Http.Filters;

namespace PoweredBy.Web.Helpers
{
    /// <summary>
    /// The action's answer is never cached: no-cache, no-store, must-revalidate on the response.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NoCacheAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            var response = actionExecutedContext.Response;
            if (response != null)
            {
                response.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true, MustRevalidate = true };
                response.Headers.Pragma.ParseAdd("no-cache");
            }
            base.OnActionExecuted(actionExecutedContext);
        }
    }
}
