/*
 * Serves the Google Vault export settings through StandardConfigController, handling the service
 * key file before saving. Get returns the stored settings with PrivateKeyPath reduced to its file
 * name. Post copies AdminUsername into TestUsername. It then processes the key through
 * UpdateProjectFile or UpdateProjectFileJson with GoogleWorkspaceKlass.PrShFS before calling
 * base.Post. Any exception in that block is logged and audited, and the save is skipped.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Web.Helpers;
using System;
using System.IO;
using System.Web.Http;
using Notification = PoweredBy.Web.Models.Notifications;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class GoogleVaultExportController : StandardConfigController<GoogleVaultSettingsExportModel, PoweredBy.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExport, GoogleVaultSettingsExportAdvancedModel, PoweredBy.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced>
    {
        public GoogleVaultExportController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        /// <summary>
        /// Shared NLog logger, written to only when key-file processing in Post throws.
        /// </summary>
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        [System.Web.Http.HttpGet,AuthorizeAction(AccessLevel.Anonymous)]
        public override ActionResult<GoogleVaultSettingsExportModel> Get()
        {
            var response = base.Get();
            if (!string.IsNullOrEmpty(response.Value.PrivateKeyPath))
            {
                response.Value.PrivateKeyPath = Path.GetFileName(response.Value.PrivateKeyPath);
            }

            return response;
        }

        public override Notification.NotificationActionResult Post(GoogleVaultSettingsExportModel model)
        {
            try
            {
                // The test account always follows the admin account, so whatever TestUsername was
                // submitted is discarded.
                model.TestUsername = model.AdminUsername;
                
                // PrivateKey mode updates PrivateKeyPath; any other method goes through the JSON
                // helper.
                if (model.GoogleAuthenticationMethod == GoogleAuthenticationMethod.PrivateKey)
                {
                    model.PrivateKeyPath = UpdateProjectFile(model.PrivateKeyPath, GoogleWorkspaceKlass.PrShFS);
                }
                else
                {
                    var parametersToReturn = UpdateProjectFileJson(model.JsonKeyPath, GoogleWorkspaceKlass.PrShFS);

                    // Here the email from the JSON result is stored in ServiceAccountEmailAddress,
                    // and only when it is non-null.
                    if (parametersToReturn.ServiceAccountEmail != null)
                    {
                        model.ServiceAccountEmailAddress = parametersToReturn.ServiceAccountEmail;
                    }
                    if (parametersToReturn.FileName != null)
                    {
                        model.JsonKeyPath = parametersToReturn.FileName;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // The audit uses a fixed message text rather than localization keys, and the
                // caller sees the generic server-error response.
                _dependencies.AuditManager.AuditError("Exception in updating file (private key: true)", ex);

                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return base.Post(model);
        }
    }
}
