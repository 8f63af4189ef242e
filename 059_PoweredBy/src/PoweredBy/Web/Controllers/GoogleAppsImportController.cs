/*
 * Serves the Google Apps import settings through StandardConfigController, mirroring the export
 * controller with import-specific keys. Get trims the active method's key path to its file name.
 * Post copies AdminUsername into TestUsername, turns the key file into a project file via
 * UpdateProjectFile or UpdateProjectFileJson, and drops invalid addresses from
 * TeamDriveDefaultOrganizers. Any exception in these steps returns a server error response instead
 * of saving.
 */
using System;
using System.IO;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;
using PoweredBy.Localization;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class GoogleAppsImportController : StandardConfigController<GoogleAppsImportModel, GoogleAppsImport, GoogleAppsImportAdvancedModel, GoogleAppsImportAdvanced>
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public GoogleAppsImportController(ICommonWebDependencies dependencies) :
            base(dependencies)
        {
        }

        #region Actions
        [HttpGet, AuthorizeAction(AccessLevel.Default)]
        public override ActionResult<GoogleAppsImportModel> Get()
        {
            var actionResult = base.Get();

            // Only the path for the active method is cut to its file name; an empty path or the
            // other method's path is returned as stored.
            if (actionResult.Value.GoogleAuthenticationMethod == GoogleAuthenticationMethod.ServiceAccount && !string.IsNullOrEmpty(actionResult.Value.PrivateKeyPath))
            {
                actionResult.Value.PrivateKeyPath = Path.GetFileName(actionResult.Value.PrivateKeyPath);
            }
            else if (actionResult.Value.GoogleAuthenticationMethod == GoogleAuthenticationMethod.OAuthToken && !string.IsNullOrEmpty(actionResult.Value.JsonKeyPath))
            {
                actionResult.Value.JsonKeyPath = Path.GetFileName(actionResult.Value.JsonKeyPath);
            }

            return actionResult;
        }

        [AuditAction("Audit_Saving_Configuration_Action"), AuthorizeAction(AccessLevel.Default)]
        public override Models.Notifications.NotificationActionResult Post(GoogleAppsImportModel model)
        {
            try
            {
                // TestUsername is overwritten with the admin user on every save.
                model.TestUsername = model.AdminUsername;
                switch (model.GoogleAuthenticationMethod)
                {
                    case GoogleAuthenticationMethod.ServiceAccount:
                        {
                            // The import keys ImportGoogleCertificatePath and ImportGoogleJsonPath
                            // differ from the export controller's keys.
                            model.PrivateKeyPath = UpdateProjectFile(model.PrivateKeyPath, "ImportGoogleCertificatePath");

                            break;
                        }
                    case GoogleAuthenticationMethod.OAuthToken:
                        {
                            var result = UpdateProjectFileJson(model.JsonKeyPath, "ImportGoogleJsonPath");

                            // A null email or file name in the JSON result leaves the posted value
                            // unchanged.
                            if (result.ServiceAccountEmail != null)
                            {
                                model.ServiceAccountEmailAddress = result.ServiceAccountEmail;
                            }

                            if (result.FileName != null)
                            {
                                model.JsonKeyPath = result.FileName;
                            }

                            break;
                        }
                }

                // Runs after the key file step, and only when both AdvancedSettings and the
                // organizer list exist.
                if (model?.AdvancedSettings != null && model.AdvancedSettings.TeamDriveDefaultOrganizers != null)
                {
                    model.AdvancedSettings.TeamDriveDefaultOrganizers.RemoveAll(e => !StringUtil.IsValidEmail(e));
                }
            }
            catch (Exception ex)
            {
                // This covers errors from both the key file step and the organizer filter; in
                // either case base.Post is skipped and nothing is saved.
                _logger.Error(ex);
                _dependencies.AuditManager.AuditError("General_Server_Error", ex);
                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            // The save runs only after the model has passed through every step above without
            // throwing.
            return base.Post(model);
        }
        #endregion


    }
}
