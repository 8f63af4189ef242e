/*
 * Serves the plain Dropbox connection form. Get passes straight through to the shared base
 * controller. Post works out a base domain and a default platform before the base class saves the
 * model. Errors in that setup are logged, audited and returned as a server-error response.
 */
using PoweredBy.Web.Helpers;
using System;
using System.Web.Http;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsDropboxController : StandardConnectionsController<Domain.ConfigurationModels.Connections.ConnectionDetailsDropboxModel>
    {
        public ConnectionsDropboxController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("controllers");

        [HttpGet]
        [AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Get_Connection_Action", "Dropbox")]
        public override MelveVia.Grpc.Common.Models.ActionResult<Domain.ConfigurationModels.Connections.ConnectionDetailsDropboxModel> Get(int id = 0, mireza.Migration.Core.PlatformConnectionType platformConnectionType = mireza.Migration.Core.PlatformConnectionType.MigrationSource)
        {
            return base.Get(id, platformConnectionType);
        }

        [AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Post_Connection_Action", "Dropbox")]

        public override Web.Models.Notifications.NotificationActionResult<int> Post(Domain.ConfigurationModels.Connections.ConnectionDetailsDropboxModel model)
        {
            try
            {
                if (string.IsNullOrEmpty(model.BaseDomainName) && !string.IsNullOrEmpty(model.AdminEmail) && model.AdminEmail.Contains("@"))
                    model.BaseDomainName = model.AdminEmail.Split('@')?[1];
                else if (string.IsNullOrEmpty(model.BaseDomainName))
                    model.BaseDomainName = "Dropbox";

                // Only a source connection with Platform 0 gets Dropbox. Export connections and
                // nonzero values are left alone.
                if (model.ConnectionType == mireza.Migration.Core.PlatformConnectionType.MigrationSource && model.Platform == 0)
                {
                    model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.Dropbox;
                }
            }
            catch (Exception e)
            {
                // We log all unhandled exceptions
                Logger.Error(e);

                // We create an Audit error message for all errors
                _dependencies.AuditManager.AuditError(Domain.Localization.AuditMessage.Create(Domain.Localization.AuditMessage.auditConnectionErrorKey, "Dropbox"), e);

                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            // Exceptions from base.Post happen after the try block and are not caught here.
            return base.Post(model);
        }
    }
}
