/*
 * Serves the Amazon Storage connection form by wrapping the shared connection controller's load
 * and save. Get returns the base result, and for a connection that is not yet saved (Id 0) it
 * fills in the Amazon Storage platform and picks a source or export connection type. Post sets up
 * the model before the base class saves it. An exception during that setup is logged, audited and
 * turned into a generic server-error response.
 */
using PoweredBy.Web.Helpers;
using System;

namespace PoweredBy.Web.Controllers.Connections
{
    public class ConnectionsAmazonStorageController : StandardConnectionsController<Domain.ConfigurationModels.Connections.ConnectionDetailsAmazonStorageModel>
    {
        public ConnectionsAmazonStorageController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("controllers");

        [AuditAction("Audit_Get_Connection_Action", "AmazonStorage")]
        public override MelveVia.Grpc.Common.Models.ActionResult<Domain.ConfigurationModels.Connections.ConnectionDetailsAmazonStorageModel> Get(int id = 0, mireza.Migration.Core.PlatformConnectionType platformConnectionType = mireza.Migration.Core.PlatformConnectionType.MigrationSource)
        {
            var response = base.Get(id, platformConnectionType);

            //Set amazon storage platform and connection type

            if (response.Value.Id == 0)
            {
                // Only MigrationSource gives a source connection. Any other requested type, not
                // only MigrationExport, makes a blank model an export connection.
                if (platformConnectionType == mireza.Migration.Core.PlatformConnectionType.MigrationSource)
                {
                    response.Value.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.AmazonStorage;
                    response.Value.ConnectionType = mireza.Migration.Core.PlatformConnectionType.MigrationSource;
                }
                else
                {
                    response.Value.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.AmazonStorage;
                    response.Value.ConnectionType = mireza.Migration.Core.PlatformConnectionType.MigrationExport;
                }
            }

            return response;
        }

        [AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Post_Connection_Action", "AmazonStorage")]

        public override Web.Models.Notifications.NotificationActionResult<int> Post(Domain.ConfigurationModels.Connections.ConnectionDetailsAmazonStorageModel model)
        {
            try
            {
                // After this step BaseDomainName always matches DomainName. For example, "old.com"
                // with DomainName "new.com" becomes "new.com", and an empty value is filled the
                // same way.
                if (string.IsNullOrEmpty(model.BaseDomainName) || !model.BaseDomainName.Equals(model.DomainName))
                    model.BaseDomainName = model.DomainName;

                // Platform 0 means no platform was chosen, so it becomes AmazonStorage for source
                // and export connections. A nonzero Platform, or any other connection type, is
                // left as it is.
                if (model.ConnectionType == mireza.Migration.Core.PlatformConnectionType.MigrationSource && model.Platform == 0)
                {
                    model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.AmazonStorage;
                }
                else if (model.ConnectionType == mireza.Migration.Core.PlatformConnectionType.MigrationExport && model.Platform == 0)
                {
                    model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.AmazonStorage;
                }
            }
            catch (Exception e)
            {
                // We log all unhandled exceptions
                Logger.Error(e);

                // We create an Audit error message for all errors
                _dependencies.AuditManager.AuditError(Domain.Localization.AuditMessage.Create(Domain.Localization.AuditMessage.auditConnectionErrorKey, "Amazon Storage"), e);

                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            // base.Post runs outside the try block, so exceptions it throws are not turned into
            // the error response above.
            return base.Post(model);
        }
    }
}
