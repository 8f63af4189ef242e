/*
 * Adjusts GroupWise connection records around the shared standard connections controller. Get
 * fills in defaults when the base returns an unsaved record. Post works out the export platform
 * from the chosen GroupWise version before handing the model to the base Post. Only this
 * normalisation step is guarded here; failures in it are logged, audited and returned as a generic
 * server error.
 */
using NLog;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using System.Web.Http;
using Xliffy.Resources.PoweredBy.Web.Controllers;
using GroupWiseVersion = PoweredBy.Domain.Common.GroupWiseVersion;


namespace PoweredBy.Web.Controllers
{
    public class ConnectionsGroupWiseController : StandardConnectionsController<ConnectionDetailsGroupWiseModel>
    {
        public ConnectionsGroupWiseController(ICommonWebDependencies dependencies) : base(dependencies) { }
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        [HttpGet]
        [AllowAnonymous]
        [AuditAction("Audit_Get_Connection_Action", new object[] { "GroupWise" })]
        public override MelveVia.Grpc.Common.Models.ActionResult<ConnectionDetailsGroupWiseModel> Get(int id = 0, mireza.Migration.Core.PlatformConnectionType platformConnectionType = mireza.Migration.Core.PlatformConnectionType.Import)
        {
            var result = base.Get(id, platformConnectionType);
            // An Id of 0 marks a record that has not been saved yet, so it gets GroupWise 2014 and
            // Import as its starting platform and connection type.
            if (result.Value.Id == 0)
            {
                result.Value.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.GroupWise2014;
                result.Value.ConnectionType = mireza.Migration.Core.PlatformConnectionType.Import;
            }
            return result;
        }

        [AllowAnonymous]
        [AuditAction("Audit_Post_Connection_Action", new object[] { "GroupWise" })]
        public override NotificationActionResult<int> Post(ConnectionDetailsGroupWiseModel model)
        {
            try
            {
                // Domain is copied into BaseDomainName only when BaseDomainName is empty and
                // Domain has text, so a BaseDomainName already sent is never overwritten.
                if (string.IsNullOrEmpty(model.BaseDomainName) && !string.IsNullOrEmpty(model.Domain)) { model.BaseDomainName = model.Domain; }
                // The platform is derived only for Import connections; any other connection type
                // keeps the Platform value the client sent.
                if (model.ConnectionType == mireza.Migration.Core.PlatformConnectionType.Import)
                {
                    // Each known version maps to its own platform, for example GroupWise70 gives
                    // MigrationPlatformExport.GroupWise70; any version not listed falls to the
                    // generic GroupWise platform.
                    switch (model.GroupWiseVersion)
                    {
                        case GroupWiseVersion.GroupWise656:
                            model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.GroupWise65;
                            break;
                        case GroupWiseVersion.GroupWise70:
                            model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.GroupWise70;
                            break;
                        case GroupWiseVersion.GroupWise80:
                            model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.GroupWise80;
                            break;
                        case GroupWiseVersion.GroupWise2014:
                            model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.GroupWise2014;
                            break;
                        default:
                            model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.GroupWise;
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The audit entry reuses the connection-settings-load-failed message with
                // "GroupWise" as its argument.
                Logger.Error(ex);
                _dependencies.AuditManager.AuditError(PoweredBy.Domain.Localization.AuditMessage.Create(loc_ApplicationServerMessageKeys.Audit_ConnectionSettingsLoadFailed, new object[] { "GroupWise" }), ex);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            // base.Post sits outside the try block, so its own exceptions are not caught by this
            // handler.
            return base.Post(model);
        }
    }
}
