/*
 * Serves connections that import from Azure Storage, including a OneDrive JSON import variant. Get
 * always loads through the base class as an export connection and only uses the requested type to
 * decide how to fill a blank model. Post makes the base domain match the domain name and forces
 * the platform to Azure Storage before base.Post saves it. Setup errors are logged, audited and
 * returned as a server-error response.
 */
using PoweredBy.Web.Helpers;
using System;
using System.Web.Http;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsAzureStorageImportController : StandardConnectionsController<Domain.ConfigurationModels.Connections.ConnectionDetailsAzureStorageImportModel>
    {
        public ConnectionsAzureStorageImportController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("controllers");

        [HttpGet]
        [AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Get_Connection_Action", "AzureStorge")]
        public override MelveVia.Grpc.Common.Models.ActionResult<Domain.ConfigurationModels.Connections.ConnectionDetailsAzureStorageImportModel> Get(int id = 0, mireza.Migration.Core.PlatformConnectionType platformConnectionType = mireza.Migration.Core.PlatformConnectionType.MigrationExport)
        {
            // The base lookup always uses MigrationExport, whatever the caller passed.
            // platformConnectionType only matters below, for a new connection.
            var response = base.Get(id, mireza.Migration.Core.PlatformConnectionType.MigrationExport);

            //Set azure storage platform and connection type

            if (response.Value.Id == 0)
            {
                response.Value.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.AzureStorage;

                    // A OneDriveImportJson request gets a fixed domain name, display name and
                    // connection type. Any other request becomes a plain export connection.
                    if (platformConnectionType == mireza.Migration.Core.PlatformConnectionType.OneDriveImportJson)
                    {
                        response.Value.DomainName = "OneDrive";
                        response.Value.Name = "OneDrive JSON Import";
                        response.Value.ConnectionType = mireza.Migration.Core.PlatformConnectionType.OneDriveImportJson;
                }
                else
                {
                    response.Value.ConnectionType = mireza.Migration.Core.PlatformConnectionType.MigrationExport;
                }
            }

            return response;
        }

        [AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Post_Connection_Action", "AzureStorge")]

        public override Web.Models.Notifications.NotificationActionResult<int> Post(Domain.ConfigurationModels.Connections.ConnectionDetailsAzureStorageImportModel model)
        {
            try
            {
                if (string.IsNullOrEmpty(model.BaseDomainName) || !model.BaseDomainName.Equals(model.DomainName))
                    model.BaseDomainName = model.DomainName;

                // Unlike the other connection controllers, this replaces any Platform value that
                // is not AzureStorage, including nonzero ones. For example, Platform 5 becomes
                // AzureStorage.
                if (model.Platform != (int)mireza.Migration.Core.MigrationPlatformExport.AzureStorage)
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
            // base.Post is outside the try block, so its exceptions propagate.
            return base.Post(model);
        }
    }

}
