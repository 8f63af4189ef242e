/*
 * Serves the Google Apps export settings through StandardConfigController, handling the key file
 * that matches the chosen GoogleAuthenticationMethod. Get shows only the file name of
 * PrivateKeyPath for ServiceAccount, or of JsonKeyPath for OAuthToken. Post copies AdminUsername
 * into TestUsername, then passes the matching key file to UpdateProjectFile or
 * UpdateProjectFileJson under an export-specific key. A failure in that step returns a server
 * error response and skips saving.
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
using PoweredBy.Localization;
using PoweredBy.Web.Helpers;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class GoogleAppsExportController : StandardConfigController<GoogleAppsExportModel, GoogleAppsExport, GoogleAppsExportAdvancedModel, GoogleAppsExportAdvanced>
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        public GoogleAppsExportController(ICommonWebDependencies dependencies) :
            base(dependencies)
        {
        }

        #region Actions
        [HttpGet, AuthorizeAction(AccessLevel.Default)]
        public override ActionResult<GoogleAppsExportModel> Get()
        {
            var actionResult = base.Get();

            // Only the path for the active method is trimmed, and empty paths are left alone. For
            // example, ServiceAccount with C:\keys\a.p12 returns a.p12, while JsonKeyPath is
            // returned as stored.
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
        public override Models.Notifications.NotificationActionResult Post(GoogleAppsExportModel model)
        {
            try
            {
                // TestUsername always mirrors the admin user on save, whatever the client sent.
                model.TestUsername = model.AdminUsername;
                // Any other authentication method leaves both key paths as the client posted them.
                switch (model.GoogleAuthenticationMethod)
                {
                    case GoogleAuthenticationMethod.ServiceAccount:
                        {
                            model.PrivateKeyPath = UpdateProjectFile(model.PrivateKeyPath, "ExportGoogleCertificatePath");

                            break;
                        }
                    case GoogleAuthenticationMethod.OAuthToken:
                        {
                            // The JSON step can yield both a service account email and a file
                            // name, and each is applied separately below.
                            var result = UpdateProjectFileJson(model.JsonKeyPath, "ExportGoogleJsonPath");

                            // A null field in the result leaves the posted value in place, so only
                            // values the JSON step produced override the model.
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
            }
            catch (Exception ex)
            {
                // Logged and audited under General_Server_Error; returning here means base.Post is
                // never reached, so nothing is saved.
                _logger.Error(ex);
                _dependencies.AuditManager.AuditError("General_Server_Error", ex);
                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return base.Post(model);
        }
        #endregion
    }
}
