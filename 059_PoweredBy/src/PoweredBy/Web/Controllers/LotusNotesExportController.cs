/*
 * Serves and saves the Lotus Notes export settings through the generic configuration controller.
 * Get hides both stored passwords behind a placeholder and strips the ID file down to its name.
 * Post stores the ID file as the project file "LotusNotesExport.ntf", puts the real passwords back
 * wherever the client returned the placeholder unchanged, and then lets the base controller save.
 */
using NLog;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using System;
using System.Web.Http;
using Xliffy.Resources.PoweredBy.Web.Controllers;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class LotusNotesExportController : StandardConfigController<LotusNotesSettingsExportModel, LotusNotesSettingsExport, LotusNotesSettingsExportAdvancedModel, LotusNotesSettingsExportAdvanced>
    {
        public LotusNotesExportController(ICommonWebDependencies dependencies) : base(dependencies)
        {
            // Both success messages warn that an application pool recycle may be needed before the
            // saved settings take effect.
            base.UpdateSuccessMessageResourceKey = Xliffy.Resources.PoweredBy.Web.Controllers.LotusNotesExportController.Item_Updated_Successfully_An_Application_Pool_Recycle_May_Be_Required_In_Order_To_Take_Affect;
            base.UpdateAdvancedSuccessMessageResourceKey = Xliffy.Resources.PoweredBy.Web.Controllers.LotusNotesExportController.Advanced_Updated_Successfully_An_Application_Pool_Recycle_May_Be_Required_In_Order_To_Take_Affect;
        }
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        [AuthorizeAction(AccessLevel.Anonymous)]
        public override MelveVia.Grpc.Common.Models.ActionResult<LotusNotesSettingsExportModel> Get()
        {
            var result = base.Get();
            if (!string.IsNullOrEmpty(result.Value.IdFile))
            {
                // Only the file name of the stored ID file path is returned to the client.
                result.Value.IdFile = System.IO.Path.GetFileName(result.Value.IdFile);
            }
            if (result.Value != null)
            {
                // Real passwords never reach the client; the placeholder returned here is what
                // Post later compares against.
                result.Value.LotusAdminPassword = PasswordPlaceholder;
            }
            if (result.Value != null)
            {
                result.Value.LotusWindowsPassword = PasswordPlaceholder;
            }
            return result;
        }

        [AuditAction("Audit_Saving_Configuration_Action")]
        [AuthorizeAction(AccessLevel.Anonymous)]
        public override NotificationActionResult Post(LotusNotesSettingsExportModel model)
        {
            try
            {
                // The ID file is saved under the fixed name "LotusNotesExport.ntf", and IdFile is
                // set to the value UpdateProjectFile returns.
                model.IdFile = UpdateProjectFile(model.IdFile, "LotusNotesExport.ntf");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // If the file cannot be stored, the failure is logged and audited and nothing is
                // saved.
                _dependencies.AuditManager.AuditError(loc_ApplicationServerMessageKeys.Audit_SavingSettingsFailed, ex);
                return this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            //If the admin password is still the original mask string then reset with the old real password
            if (model.LotusAdminPassword == PasswordPlaceholder) { model.LotusAdminPassword = ConfigurationProvider.Configuration.NotesAdminPassword; }
            if (model.LotusWindowsPassword == PasswordPlaceholder) { model.LotusWindowsPassword = ConfigurationProvider.Configuration.NotesWindowsPassword; }
            // The placeholder checks must run before saving; otherwise the placeholder text would
            // be stored as the password.
            return base.Post(model);
        }
    }
}
