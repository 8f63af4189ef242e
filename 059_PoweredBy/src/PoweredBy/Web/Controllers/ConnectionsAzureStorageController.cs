/*
 * Serves the Azure Storage connection form by wrapping the shared connection controller's load and
 * save. Get passes the request to the base class, and for a connection not yet saved (Id 0) it
 * sets the Azure Storage platform and a source or export type. Post makes the base domain match
 * the domain name and fills in a missing platform, then hands the model to base.Post. Exceptions
 * in that setup are logged, audited and returned as a server-error response.
 */
using PoweredBy.Web.Helpers;
using System;
using System.Web.Http;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsAzureStorageController : StandardConnectionsController<Domain.ConfigurationModels.Connections.ConnectionDetailsAzureStorageModel>
    {
        public ConnectionsAzureStorageController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("controllers");

        [HttpGet]
        [AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Get_Connection_Action", "AzureStorge")]
        public override MelveVia.Grpc.Common.Models.ActionResult<Domain.ConfigurationModels.Connections.ConnectionDetailsAzureStorageModel> Get(int id = 0, mireza.Migration.Core.PlatformConnectionType platformConnectionType = mireza.Migration.Core.PlatformConnectionType.MigrationSource)
        {
            var response = base.Get(id, platformConnectionType);

            //Set azure storage platform and connection type

            if (response.Value.Id == 0)
            {
                // Only a MigrationSource request gives a source connection. Every other requested
                // type makes the blank model an export connection.
                if (platformConnectionType == mireza.Migration.Core.PlatformConnectionType.MigrationSource)
                {
                    response.Value.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.AzureStorage;
                    response.Value.ConnectionType = mireza.Migration.Core.PlatformConnectionType.MigrationSource;
                }
                else
                {
                    response.Value.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.AzureStorage;
                    response.Value.ConnectionType = mireza.Migration.Core.PlatformConnectionType.MigrationExport;
                }
            }

            return response;
        }

        [AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Post_Connection_Action", "AzureStorge")]

        public override Web.Models.Notifications.NotificationActionResult<int> Post(Domain.ConfigurationModels.Connections.ConnectionDetailsAzureStorageModel model)
        {
            try
            {
                // This leaves BaseDomainName equal to DomainName in every case. For example, an
                // empty or different value such as "a.net" against DomainName "b.net" becomes
                // "b.net".
                if (string.IsNullOrEmpty(model.BaseDomainName) || !model.BaseDomainName.Equals(model.DomainName))
                    model.BaseDomainName = model.DomainName;

                // Platform 0 becomes AzureStorage only for source or export connections. A nonzero
                // value is kept.
                if (model.ConnectionType == mireza.Migration.Core.PlatformConnectionType.MigrationSource && model.Platform == 0)
                {
                    model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.AzureStorage;
                }
                else if (model.ConnectionType == mireza.Migration.Core.PlatformConnectionType.MigrationExport && model.Platform == 0)
                {
                    model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.AzureStorage;
                }
            }
            catch (Exception e)
            {
                // We log all unhandled exceptions
                Logger.Error(e);

                // We create an Audit error message for all errors
                _dependencies.AuditManager.AuditError(Domain.Localization.AuditMessage.Create(Domain.Localization.AuditMessage.auditConnectionErrorKey, "Azure Storage"), e);

                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            // Exceptions from base.Post happen after the try block and pass through without the
            // audit entry.
            return base.Post(model);
        }
    }
}
