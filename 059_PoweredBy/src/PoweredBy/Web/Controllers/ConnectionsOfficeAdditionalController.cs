/*
 * Serves reading and saving one kind of Office connection's details, with all loading, validation
 * and saving done by the generic connections controller base for ConnectionDetailsOfficeModel.
 * Both overrides pass their arguments through unchanged. What they add is default-level
 * authorization and auditing under the "Office" label on each call.
 */
using NLog;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Web.Helpers;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Models.Notifications;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsOfficeAdditionalController : StandardConnectionsController<ConnectionDetailsOfficeModel>
    {
        public ConnectionsOfficeAdditionalController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        private static readonly Logger Logger = LogManager.GetLogger("Web.ConnectionsOfficeAdditional");

        [HttpGet]
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Get_Connection_Action", "Office")]
        public override ActionResult<ConnectionDetailsOfficeModel> Get(int id = 0, PlatformConnectionType platformConnectionType = PlatformConnectionType.Source)
        {
            return base.Get(id, platformConnectionType);
        }

        /// <summary>
        /// Post has no verb attribute, so it is reached by the Web API convention that maps a
        /// method named Post to HTTP POST.
        /// </summary>
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Post_Connection_Action", "Office")]
        public override NotificationActionResult<int> Post(ConnectionDetailsOfficeModel model)
        {
            return base.Post(model);
        }
    }
}
