/*
 * Serves Oracle Communications connection details through the generic connections controller base,
 * filling in defaults the client may leave out. Get marks a connection with Id 0 as a source on
 * platform 35. Post derives a missing base domain and sets the same platform for unassigned source
 * connections before saving through the base.
 */
using NLog;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Web.Helpers;
using System;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Models.Notifications;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsOracleCommunicationsController : StandardConnectionsController<ConnectionDetailsOracleCommunicationsModel>
    {
        public ConnectionsOracleCommunicationsController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        private static readonly Logger Logger = LogManager.GetLogger("Web.ConnectionsOracleCommunications");

        [HttpGet]
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Get_Connection_Action", "ORacleCommunications")]
        public override ActionResult<ConnectionDetailsOracleCommunicationsModel> Get(int id = 0, PlatformConnectionType platformConnectionType = PlatformConnectionType.Source)
        {
            var actionresult = base.Get(id, platformConnectionType);
            // An Id of 0 gets these defaults; a connection with a real id is returned as loaded.
            if (actionresult.Value.Id == 0)
            {
                actionresult.Value.Platform = 35;
                  actionresult.Value.ConnectionType = PlatformConnectionType.Source;
            }
            return actionresult;
        }

        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Post_Connection_Action", "ORacleCommunications")]
        public override NotificationActionResult<int> Post(ConnectionDetailsOracleCommunicationsModel model)
        {
            try
            {
                // Only applies when no base domain was given and the admin name has an @;
                // otherwise a missing base domain is filled with the fixed default below,
                // and a base domain the client sent is kept.
                if (string.IsNullOrEmpty(model.BaseDomainName) && !string.IsNullOrEmpty(model.AdminName) && model.AdminName.Contains("@"))
                {
                    model.BaseDomainName = model.AdminName.Split('@')?[1];
                }
                else if (string.IsNullOrEmpty(model.BaseDomainName))
                {
                    model.BaseDomainName = "MelveVia.onmicrosoft.com";
                }

                // Matches the Get default, so a source connection saved without a platform gets
                // platform 35.
                if (model.ConnectionType == PlatformConnectionType.Source && model.Platform == 0)
                {
                    model.Platform = 35;
                }
            }
            catch (Exception e)
            {
                // Only the defaulting steps reach this catch; base.Post runs after the try, so its
                // exceptions are not turned into this error response.
                Logger.Error(e);
                _dependencies.AuditManager.AuditError(AuditMessage.Create(AuditMessageKeys.Generic_Error, new object[] { "ORacleCommunications" }), e);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return base.Post(model);
        }
    }
}
