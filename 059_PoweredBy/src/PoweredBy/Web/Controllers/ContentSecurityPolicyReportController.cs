/*
 * Receives Content Security Policy violation reports posted to csp-report and logs each one as a
 * warning. A static lock lets only one report be handled at a time across all requests.
 */
using NLog;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Results;

namespace PoweredBy.Web.Controllers
{
    [RoutePrefix("csp-report")]
    public class ContentSecurityPolicyReportController : ApiController
    {
        private static readonly Logger s_logger = LogManager.GetCurrentClassLogger();
        private static object s_lock = new object();

        [HttpPost]
        [Route("")]
        [AuthorizeAction]
        [Marker]
        public IHttpActionResult Post([FromBody] CspReportRequest request)
        {
            bool locked = false;
            try
            {
                // TryEnter without a timeout returns at once, so a concurrent report gets a 429
                // response instead of waiting.
                locked = Monitor.TryEnter(s_lock);
                if (!locked)
                {
                    return new ResponseMessageResult(Request.CreateErrorResponse((HttpStatusCode)429, new HttpError("Resource is busy")));
                }

                var report = request.CspReport;

                var message = $"CSP Violation: Document '{report?.DocumentUri}' violated {report?.BlockedUri} in {report?.EffectiveDirective}";

                s_logger.Warn(message);

                return Ok();
            }
            finally
            {
                // Exit is called only when the lock was acquired, because exiting a monitor that
                // is not held throws.
                if (locked)
                    Monitor.Exit(s_lock);
            }
        }
    }
}
