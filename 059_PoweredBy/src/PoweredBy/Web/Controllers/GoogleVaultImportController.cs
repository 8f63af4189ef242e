/*
 * Serves the Google Vault import settings through StandardConfigController, overriding only Post.
 * Post sets TestUsername to AdminUsername. It processes the key file through UpdateProjectFile or
 * UpdateProjectFileJson with GoogleWorkspaceImportKlass.PrShFS, then saves through base.Post. An
 * exception in that block is logged, audited and returned as a generic error without saving.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Web.Helpers;
using System;
using System.Web.Http;
using Notification = PoweredBy.Web.Models.Notifications;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class GoogleVaultImportController : StandardConfigController<GoogleVaultImportModel, PoweredBy.Domain.ConfigurationModels.GoogleVaultSettingsImport, GoogleVaultImportAdvancedModel, PoweredBy.Domain.ConfigurationModels.GoogleVaultImportAdvanced>
    {
        public GoogleVaultImportController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        /// <summary>
        /// NLog logger shared across instances, used only in Post's catch block.
        /// </summary>
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public override Notification.NotificationActionResult Post(GoogleVaultImportModel model)
        {
            try
            {
                // Overwrites any submitted TestUsername with AdminUsername.
                model.TestUsername = model.AdminUsername;
                
                // PrivateKey processes PrivateKeyPath; all other methods process JsonKeyPath and
                // may also fill ServiceAccountEmailAddress.
                if (model.GoogleAuthenticationMethod == GoogleAuthenticationMethod.PrivateKey)
                {
                    model.PrivateKeyPath = UpdateProjectFile(model.PrivateKeyPath, GoogleWorkspaceImportKlass.PrShFS);
                }
                else
                {
                    var parametersToReturn = UpdateProjectFileJson(model.JsonKeyPath, GoogleWorkspaceImportKlass.PrShFS);

                    // Null fields in the JSON result keep the values the user submitted.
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
                _dependencies.AuditManager.AuditError("Exception in updating file (private key: true)", ex);

                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return base.Post(model);
        }
    }
}
