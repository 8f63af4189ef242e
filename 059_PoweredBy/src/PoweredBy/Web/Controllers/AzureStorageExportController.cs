/*
 * Handles saving of Azure storage export settings. Before the shared save runs, Post replaces the
 * decryption key file path with the value UpdateProjectFile returns for "Export". If that step
 * throws, the error is logged and audited, a server-error result is returned and nothing is saved.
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
    public class AzureStorageExportController : StandardConfigController<AzureStorageExportModel,
        AzureStorageExport, AzureStorageExportAdvancedModel, AzureStorageExportAdvanced>
    {
        private static readonly Logger Logger9 = LogManager.GetLogger(nameof(AzureStorageExportController));

        public AzureStorageExportController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        public override NotificationActionResult Post(AzureStorageExportModel model)
        {
            try
            {
                model.AdvancedSettings.DecryptionKeyFilePath =
                    UpdateProjectFile(model.AdvancedSettings.DecryptionKeyFilePath, "Export");
            }
            catch (Exception e)
            {
                Logger9.Error(e);
                _dependencies.AuditManager.AuditError(
                    AuditMessage.Create("Audit_Error_Creating_StorageKeyFile", "Export"),
                    e);
                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            // The base Post receives the model with the rewritten path, and runs only when that
            // step succeeded.
            return base.Post(model);
        }
    }
}
