/*
 * Serves and saves Google Cloud Storage connection records on top of
 * StandardConnectionsController, adding key-file handling around the base calls. Get loads a
 * record from the base, cuts the stored key path for the chosen authentication method down to a
 * bare file name, and fills defaults for a record that is not yet saved. Post takes the service
 * account e-mail and file name from an uploaded JSON key, copies the admin username and domain,
 * sets Platform to 10 and saves through the base. Only after a successful save does it pass the
 * original key path and the new Id to the base's file-update helpers.
 */
using Newtonsoft.Json;
using NLog;
using PoweredBy.Domain.Common;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using System;
using System.IO;
using System.Reflection;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using PoweredBy.Common.Models;
using PoweredBy.Web.Common;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsGoogleCloudStorageImportController : StandardConnectionsController<ConnectionDetailsGoogleCloudStorageImportModel>
    {
        public ConnectionsGoogleCloudStorageImportController(ICommonWebDependencies dependencies)
            : base(dependencies)
        {

        }

        /// <summary>
        /// Static logger shared by every instance; in this class it is used only in Post's catch
        /// block.
        /// </summary>
        private static readonly ILogger _logger = LogManager.GetLogger(nameof(ConnectionsGoogleCloudStorageImportController));
        /// <summary>
        /// Gets a connection method
        /// </summary>
        /// <param name="id">unique identifier</param>
        /// <param name="platformConnectionType">whether it is import or export</param>
        /// <returns>connection details</returns>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Get_Connection_Action", "GoogleCloudStorage")]
        public override ActionResult<ConnectionDetailsGoogleCloudStorageImportModel> Get(int id = 0, PlatformConnectionType platformConnectionType = PlatformConnectionType.Import)
        {
            var result = base.Get(id, platformConnectionType);
            // Only the path for the selected method is kept, and it is reduced to its file name,
            // e.g. "C:\keys\svc.p12" becomes "svc.p12" while JsonKeyPath is emptied; when the
            // selected method's path is empty, both fields are left as loaded.
            if (result.Value.GoogleAuthenticationMethod == GoogleAuthenticationMethod.P12Key &&
                !string.IsNullOrEmpty(result.Value.PrivateKeyPath))
            {
                result.Value.PrivateKeyPath = Path.GetFileName(result.Value.PrivateKeyPath);
                result.Value.JsonKeyPath = string.Empty;
            }
            else if (result.Value.GoogleAuthenticationMethod == GoogleAuthenticationMethod.JsonKeyFile &&
                     !string.IsNullOrEmpty(result.Value.JsonKeyPath))
            {
                result.Value.JsonKeyPath = Path.GetFileName(result.Value.JsonKeyPath);
                result.Value.PrivateKeyPath = string.Empty;
            }

            // An Id of 0 marks a record not yet saved. An Administration request gets fixed
            // display values and a blank name, and every other requested type becomes Import.
            if (result.Value.Id == 0)
            {
                result.Value.Platform = 10;
                if (platformConnectionType == PlatformConnectionType.Administration)
                {

                    result.Value.DomainName = "Google Cloud Storage";
                    result.Value.Name = "";
                    result.Value.ConnectionType = PlatformConnectionType.Administration;
                    result.Value.AdminUsername = "Admin for Google Workspace";
                }
                else
                {
                    result.Value.ConnectionType = PlatformConnectionType.Import;
                }
            }

            return result;
        }

        /// <summary>
        /// Adds a connection method
        /// </summary>
        /// <param name="model">connection details</param>
        /// <returns>errors</returns>
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Post_Connection_Action", "GoogleCloudStorage")]
        public override NotificationActionResult<int> Post(ConnectionDetailsGoogleCloudStorageImportModel model)
        {
            // Captured before JsonKeyPath may be replaced by the parsed file name, so the file
            // update after the save still receives the path the client sent.
            var privateKeyPath = string.Empty;
            try
            {
                // Authentication methods other than these two match no case, leave privateKeyPath
                // empty and get no file update after the save.
                switch (model.GoogleAuthenticationMethod)
                {
                    case GoogleAuthenticationMethod.P12Key:
                        privateKeyPath = model.PrivateKeyPath;
                        break;
                    case GoogleAuthenticationMethod.JsonKeyFile:
                        privateKeyPath = model.JsonKeyPath;
                        // A null result, or a null field in it, leaves the model as sent;
                        // otherwise the parsed e-mail and file name replace the client's values.
                        var result = GetParsedJsonFileDataParams(model.JsonKeyPath);
                        if (result != null)
                        {
                            if (result.ServiceAccountEmail != null)
                            {
                                model.ServiceAccountEmailAddress = result.ServiceAccountEmail;
                            }

                            if (result.FileName != null)
                            {
                                model.JsonKeyPath = result.FileName;
                            }
                        }

                        break;
                }

                model.TestUsername = model.AdminUsername;
                // After this step BaseDomainName always equals DomainName, because it is replaced
                // when empty or when the case-sensitive comparison differs, e.g. "Example.com"
                // against "example.com".
                if (string.IsNullOrEmpty(model.BaseDomainName) || !model.BaseDomainName.Equals(model.DomainName))
                {
                    model.BaseDomainName = model.DomainName;
                }

                // Set on every save whatever the client sent, whereas Get sets it only for new
                // records.
                model.Platform = 10;
                var notification = base.Post(model);

                // The file updates need the Id that the base returns in notification.Value, so
                // they run only after a successful save; a failed or null notification is returned
                // unchanged.
                if (notification != null && notification.Success)
                {
                    model.Id = notification.Value;
                    switch (model.GoogleAuthenticationMethod)
                    {
                        case GoogleAuthenticationMethod.P12Key:
                            // The PropertyInfo for PrivateKeyPath is passed with the connection
                            // type to ReadConfigSettingFileProperty, and that value goes with the
                            // captured path and new Id to UpdatePlatformConnectionFile.
                            var privateKeyPathInfo = model.GetType().GetProperty(nameof(model.PrivateKeyPath));
                            var privateKeyPathValue = ReadConfigSettingFileProperty(privateKeyPathInfo, model.ConnectionType);
                            UpdatePlatformConnectionFile(privateKeyPath, model.Id, privateKeyPathValue);

                            break;
                        case GoogleAuthenticationMethod.JsonKeyFile:
                            // Same sequence for the JSON key, using the JsonKeyPath property and
                            // UpdatePlatformConnectionFileJson.
                            var serviceAccountKeyPathInfo = model.GetType().GetProperty(nameof(model.JsonKeyPath));
                            var serviceAccountKeyPathValue = ReadConfigSettingFileProperty(serviceAccountKeyPathInfo, model.ConnectionType);
                            UpdatePlatformConnectionFileJson(privateKeyPath, model.Id, serviceAccountKeyPathValue);

                            break;
                    }
                }

                return notification;
            }
            catch (Exception ex)
            {
                // Any exception in mapping, saving or file updating is logged and audited, and the
                // client receives only a generic server error built from the title and message
                // keys.
                _logger.Error(ex);
                _dependencies.AuditManager.AuditError(AuditMessage.Create(AuditMessages.UnknownError, "GoogleCloudStorageImportConnection"), ex, null);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }
    }
}
