/*
 * Handles saving of Azure storage import settings in the same way as the export controller, with
 * the encryption key file path and the label "Import". If UpdateProjectFile throws, the error is
 * logged and audited and a server-error result is returned. The base Post then never runs, so the
 * model is not saved with a path that was never rewritten.
 */
using System;
using System.Web.Http;
using NLog;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class AzureStorageImportController : StandardConfigController<AzureStorageImportModel,
        AzureStorageImport, AzureStorageImportAdvancedModel, AzureStorageImportAdvanced>
    {
        private static readonly Logger Logger10 = LogManager.GetLogger(nameof(AzureStorageImportController));

        public AzureStorageImportController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        public override NotificationActionResult Post(AzureStorageImportModel model)
        {
            try
            {
                // The value UpdateProjectFile returns replaces the posted path before the base
                // Post stores the model.
                model.AdvancedSettings.EncryptionKeyFilePath =
                    UpdateProjectFile(model.AdvancedSettings.EncryptionKeyFilePath, "Import");
            }
            catch (Exception e)
            {
                Logger10.Error(e);
                _dependencies.AuditManager.AuditError(
                    AuditMessage.Create("Audit_Error_Creating_StorageKeyFile", "Import"),
                    e);
                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return base.Post(model);
        }
    }
}
