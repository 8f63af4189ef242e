/*
 * Settings controller for an export configuration, built on StandardConfigController, which
 * supplies the Get and Post that it overrides. Get hides where the JWT configuration file is
 * stored and returns only its file name. Post first stores the posted JWT configuration file
 * through UpdateProjectFile and replaces the model's value with the returned path, then hands the
 * model to the base save. If storing the file fails, it logs, audits and returns the generic error
 * result without saving.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Services.Plugins.SettingsProto.V1;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Common;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Utils;
using System;
using System.IO;
using System.Web.Http;

using BoxExportSettingsModel = PoweredBy.Web.Models.Configuration.BoxExportSettingsModel;  // the portal's view model (the domain has an advanced model of the same name)
using BoxExportAdvancedSettingsModel = PoweredBy.Web.Models.Configuration.BoxExportAdvancedSettingsModel;  // the portal's view model (the domain has an advanced model of the same name)
namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class BoxExportController : StandardConfigController<BoxExportSettingsModel, BoxExportSettings, BoxExportAdvancedSettingsModel, BoxExportAdvancedSettings>
    {
        #region Private Fields

        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("Web");
        private readonly MelveVia.Grpc.Clients.Interfaces.IPrimaryMigrationServiceClient _migrationService;
        private readonly IServiceCaller _serviceCaller;

        #endregion Private Fields

        /// <summary>
        /// Only the common dependencies go to the base; the migration service and service caller
        /// are kept in this controller's fields.
        /// </summary>
        public BoxExportController(IConfigControllerDependencies dependencies) : base(dependencies.CommonDependencies)
        {
            this._migrationService = dependencies.MigrationService;
            this._serviceCaller = dependencies.ServiceCaller;
        }

        public override ActionResult<BoxExportSettingsModel> Get()
        {
            var response = base.Get();

            // Both checks skip responses that carry no value or no stored file. For example, a
            // stored "C:\\data\\cfg.json" is returned as "cfg.json".
            if (response.Value != null && !string.IsNullOrEmpty(response.Value.JWTConfigurationFile))
            {
                // only file name needed for public
                response.Value.JWTConfigurationFile = Path.GetFileName(response.Value.JWTConfigurationFile);
            }

            return response;
        }

        [AuditAction("Audit_Saving_Configuration_Action")]
        [AuthorizeAction(AccessLevel.Edit)]
        public override NotificationActionResult Post(BoxExportSettingsModel model)
        {
            try
            {
                // relative will be provided by fronted
                model.JWTConfigurationFile = this.UpdateProjectFile(model.JWTConfigurationFile, "JWTConfigurationFile");
            }
            catch (System.Exception ex)
            {
                // The failure is logged and audited under a fixed key before the error response is
                // built.
                _logger.Error(ex);
                _dependencies.AuditManager.AuditError("Audit_Error_Saving_Configuration_Message", ex);
                // Returns before base.Post, so nothing from the model is saved when the file
                // update fails; the error response also publishes a user error notification.
                return this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            // By this point the model holds the path returned by UpdateProjectFile rather than the
            // posted value.
            return base.Post(model);
        }
    }
}
