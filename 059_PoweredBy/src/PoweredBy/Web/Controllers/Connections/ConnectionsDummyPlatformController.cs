/*
 * Serves the connection form for the dummy platform on top of the shared connection controller.
 * Get sets defaults on a new, unsaved connection. Post fills in the base domain and platform
 * before the base class saves the model. Setup errors are logged, audited and returned as a
 * server-error response.
 */
using PoweredBy.Web.Helpers;
using System;
using System.Web.Http;

namespace PoweredBy.Web.Controllers.Connections
{
    public class ConnectionsDummyPlatformController : StandardConnectionsController<Domain.ConfigurationModels.Connections.ConnectionDetailsDummyPlatformModel>
    {
        public ConnectionsDummyPlatformController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("controllers");

        [HttpGet]
        [AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Get_Connection_Action", "DummyPlatform")]
        public override MelveVia.Grpc.Common.Models.ActionResult<Domain.ConfigurationModels.Connections.ConnectionDetailsDummyPlatformModel> Get(int id = 0, mireza.Migration.Core.PlatformConnectionType platformConnectionType = mireza.Migration.Core.PlatformConnectionType.MigrationSource)
        {
            var response = base.Get(id, platformConnectionType);

            //Set dummy platform and connection type

            if (response.Value.Id == 0)
            {
                // For an unsaved connection (Id 0), Platform is set to the literal 20 and the type
                // is always MigrationSource, whatever platformConnectionType was asked for.
                response.Value.Platform = 20;
                response.Value.ConnectionType = mireza.Migration.Core.PlatformConnectionType.MigrationSource;
            }

            return response;
        }

        [AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Post_Connection_Action", "DummyPlatform")]
        public override Web.Models.Notifications.NotificationActionResult<int> Post(Domain.ConfigurationModels.Connections.ConnectionDetailsDummyPlatformModel model)
        {
            try
            {
                // A Configuration is built only to read the ExportDomain that goes with the
                // DummyPlatform setting.
                var config = new mireza.Migration.Core.Configuration()
                { MigrationPlatform = mireza.Migration.Core.MigrationPlatformExport.DummyPlatform };

                // Any BaseDomainName sent by the client is overwritten here.
                model.BaseDomainName = config.ExportDomain;

                // Only a source connection with no platform (0) is given DummyPlatform. Other
                // combinations keep their Platform value.
                if (model.ConnectionType == mireza.Migration.Core.PlatformConnectionType.MigrationSource && model.Platform == 0)
                {
                    model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.DummyPlatform;
                }
            }
            catch (Exception e)
            {
                // We log all unhandled exceptions
                Logger.Error(e);

                // We create an Audit error message for all errors
                _dependencies.AuditManager.AuditError(Domain.Localization.AuditMessage.Create(Domain.Localization.AuditMessage.auditConnectionErrorKey, "Dummy Platform"), e);

                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            // Exceptions from base.Post are outside the try block and are not caught here.
            return base.Post(model);
        }
    }
}
