/*
 * Serves the Box connection form. Saving also stores an uploaded JWT configuration file against
 * the saved connection. Post fixes the base domain to "Box" and saves through the base class. Only
 * after a successful save does it use the returned id to record the file under a setting name
 * worked out from the model's JWTConfiguration property. Any exception along the way, including
 * from the save itself, is logged, audited and returned as a server-error response.
 */
using MelveVia.Grpc.Common.Interfaces;
using PoweredBy.Web.Common;
using System;
using System.Web.Http;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsBoxController : StandardConnectionsController<Domain.ConfigurationModels.Connections.ConnectionDetailsBoxModel>
    {
        private readonly IWebEventsToBrowser _eventsToBrowser;

        /// <summary>
        /// The base class gets only the common dependencies, and a null eventsToBrowser fails
        /// construction at once.
        /// </summary>
        public ConnectionsBoxController(IConfigControllerDependencies dependencies, IWebEventsToBrowser eventsToBrowser) : base(dependencies.CommonDependencies)
        {
            _eventsToBrowser = eventsToBrowser ?? throw new ArgumentNullException(nameof(eventsToBrowser));
        }

        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("controllers");

        [HttpGet]
        [AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Get_Connection_Action", "Box")]
        public override MelveVia.Grpc.Common.Models.ActionResult<Domain.ConfigurationModels.Connections.ConnectionDetailsBoxModel> Get(int id = 0, mireza.Migration.Core.PlatformConnectionType platformConnectionType = mireza.Migration.Core.PlatformConnectionType.MigrationSource)
        {
            return base.Get(id, platformConnectionType);
        }

        [AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Post_Connection_Action", "Box")]
        public override Web.Models.Notifications.NotificationActionResult<int> Post(Domain.ConfigurationModels.Connections.ConnectionDetailsBoxModel model)
        {
            Web.Models.Notifications.NotificationActionResult<int> response;
            try
            {
                // Every Box connection gets the same base domain, whatever the client sent.
                model.BaseDomainName = "Box";

                if (model.Id != 0)
                {
                    var box = base.Get(model.Id).Value;
                }

                // Unlike the simpler connection controllers, the save runs inside the try block,
                // so its failures are also audited.
                response = base.Post(model);

                // A null or failed response is returned unchanged, and no file is stored.
                if (response != null && response.Success)
                {
                    // The id is taken from the save result first, so a new connection's file is
                    // recorded under its new id rather than 0.
                    model.Id = response.Value;

                    //-- Add this file to configuration
                    var config = model.JWTConfigurationFile;

                    System.Reflection.PropertyInfo property = model.GetType().GetProperty("JWTConfiguration");
                    // The setting name comes from the JWTConfiguration property's metadata
                    // together with the connection type, through the base class helper.
                    var constantName = ReadConfigSettingFileProperty(property, model.ConnectionType);

                    UpdatePlatformConnectionFile(config, model.Id, constantName);
                }
            }
            catch (Exception e)
            {
                // We log all unhandled exceptions
                _logger.Error(e);
                _dependencies.AuditManager.AuditError(Domain.Localization.AuditMessage.Create(Domain.Localization.AuditMessage.auditConnectionErrorKey, "Box"), e);

                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            return response;
        }
    }
}
