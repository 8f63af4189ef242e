/*
 * Serves the Google Cloud Storage export settings through StandardConfigController and adds
 * key-file handling to Get and Post. Get returns what the base loads, but cuts PrivateKeyPath down
 * to its file name. Post works in a fixed order. First the authentication key goes through
 * UpdateProjectFile or UpdateProjectFileJson with GoogleMigrationDetailsKlass.PrShFS. Then
 * DecryptionKeyFilePath goes through UpdateProjectFile with PubShFS. Only after both succeed is
 * the updated model handed to base.Post.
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

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class GoogleCloudStorageExportController : StandardConfigController<GoogleCloudStorageExportModel, PoweredBy.Domain.ConfigurationModels.GoogleCloudStorageExport, GoogleCloudStorageExportAdvancedModel, PoweredBy.Domain.ConfigurationModels.GoogleCloudStorageExportAdvanced>
    {
        public GoogleCloudStorageExportController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        /// <summary>
        /// One NLog logger shared by every instance of this controller, written to only on the Post
        /// error paths.
        /// </summary>
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        [System.Web.Http.HttpGet,AuthorizeAction(AccessLevel.Anonymous)]
        public override ActionResult<GoogleCloudStorageExportModel> Get()
        {
            var response = base.Get();
            // A null or empty path is returned unchanged; otherwise only the name is kept, so
            // C:\keys\a.p12 is sent back as a.p12.
            if (!string.IsNullOrEmpty(response.Value.PrivateKeyPath))
            {
                response.Value.PrivateKeyPath = Path.GetFileName(response.Value.PrivateKeyPath);
            }

            return response;
        }

        [AuditAction("Audit_Saving_Configuration_Action")]
        [AuthorizeAction(AccessLevel.Anonymous)]
        public override Models.Notifications.NotificationActionResult Post(GoogleCloudStorageExportModel model)
        {
            try
            {
                // Exactly one key file is handled per save: PrivateKey mode uses PrivateKeyPath,
                // and every other method falls to the JSON branch with JsonKeyPath.
                if (model.GoogleAuthenticationMethod == GoogleAuthenticationMethod.PrivateKey)
                {
                    model.PrivateKeyPath = UpdateProjectFile(model.PrivateKeyPath, GoogleMigrationDetailsKlass.PrShFS);
                }
                else
                {
                    var parametersToReturn = UpdateProjectFileJson(model.JsonKeyPath, GoogleMigrationDetailsKlass.PrShFS);

                    // A null field in the result leaves the submitted value in place, so a result
                    // with only FileName set keeps the user's ServiceAccountEmail.
                    if (parametersToReturn.ServiceAccountEmail != null)
                    {
                        model.ServiceAccountEmail = parametersToReturn.ServiceAccountEmail;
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
                // The audit pairs ServerErrorMessageKey with ServiceAuthenticationFileErrorMsg,
                // while the caller gets only the generic server-error title and message.
                _dependencies.AuditManager.AuditError(PoweredBy.Domain.Localization.AuditMessage.Create(ServerErrorMessageKey, ServiceAuthenticationFileErrorMsg), ex);

                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            // A separate try block, reached only after the authentication key succeeded; a failure
            // here also stops the save.
            try
            {
                model.AdvancedSettings.DecryptionKeyFilePath = UpdateProjectFile(model.AdvancedSettings.DecryptionKeyFilePath, GoogleMigrationDetailsKlass.PubShFS);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                _dependencies.AuditManager.AuditError(PoweredBy.Domain.Localization.AuditMessage.Create(ServerErrorMessageKey, ServiceAuthenticationFileErrorMsg), ex);

                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            // Reached only when both file steps returned normally, so the base saves the rewritten
            // paths.
            return base.Post(model);
        }
    }
}
