/*
 * Handles Google Apps connections, whose credentials come from either a P12 private key file or a
 * JSON key file. Get cuts the stored key path for the active method down to a bare file name and
 * clears the other method's path. For a new connection it also sets the platform and the type for
 * the requested side. Post first fills fields from the parsed JSON key, copies the admin user name
 * into the test user name, matches the domain names and defaults the platform, then calls the base
 * Post. If the save succeeds, Post passes the key file, the new id and an encryption key read for
 * the matching property to the base class.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using System;
using System.IO;
using System.Web;
using System.Web.Http;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsGoogleAppsController : StandardConnectionsController<ConnectionDetailsGoogleAppsModel>
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(ConnectionsGoogleAppsController));

        public ConnectionsGoogleAppsController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.User)]
        [AuditAction("Audit_Get_Connection_Action", "GoogleApps")]
        public override ActionResult<ConnectionDetailsGoogleAppsModel> Get(int id = 0, PlatformConnectionType platformConnectionType = PlatformConnectionType.Source)
        {
            var requestResult = base.Get(id, platformConnectionType);

            // Only the file name is returned to the client, so a stored path dir/keys/a.p12 comes
            // back as a.p12. The unused path field is emptied so only the active method's key
            // appears.
            if (requestResult.Value.GoogleAuthenticationMethod == GoogleAuthenticationMethod.P12 && !string.IsNullOrEmpty(requestResult.Value.PrivateKeyPath))
            {
                // Extract the filename from the full path
                requestResult.Value.PrivateKeyPath = Path.GetFileName(requestResult.Value.PrivateKeyPath);
                requestResult.Value.JsonKeyPath = string.Empty;
            }
            else if (requestResult.Value.GoogleAuthenticationMethod == GoogleAuthenticationMethod.Json && !string.IsNullOrEmpty(requestResult.Value.JsonKeyPath))
            {
                // Extract the filename from the full path
                requestResult.Value.JsonKeyPath = Path.GetFileName(requestResult.Value.JsonKeyPath);
                requestResult.Value.PrivateKeyPath = string.Empty;
            }

            // An Id of 0 means there is no saved record yet. A Source request gets the export
            // platform, and any other requested type gets the import platform and Destination.
            if (requestResult.Value.Id == 0)
            {
                if (platformConnectionType == PlatformConnectionType.Source)
                {
                    requestResult.Value.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.GoogleAppsMigration;
                    requestResult.Value.ConnectionType = PlatformConnectionType.Source;
                }
                else
                {
                    requestResult.Value.Platform = (int)mireza.Migration.Core.MigrationPlatformImport.GoogleApps;
                    requestResult.Value.ConnectionType = PlatformConnectionType.Destination;
                }
            }

            return requestResult;
        }

        [AuthorizeAction(AccessLevel.User)]
        [AuditAction("Audit_Post_Connection_Action", "GoogleApps")]
        public override NotificationActionResult<int> Post(ConnectionDetailsGoogleAppsModel model)
        {
            // Keeps the key path exactly as the client sent it, because the JSON case may
            // overwrite JsonKeyPath before the file is handled after the save.
            var filePath = string.Empty;
            NotificationActionResult<int> response = null;

            try
            {
                switch (model.GoogleAuthenticationMethod)
                {
                    case GoogleAuthenticationMethod.P12:
                        filePath = model.PrivateKeyPath;
                        break;
                    case GoogleAuthenticationMethod.Json:
                        filePath = model.JsonKeyPath;

                        // When parsing returns values, they replace the service account address
                        // and the key path; any null field leaves the model's value as sent.
                        var parsedJSonDataFromFile = GetParsedJsonFileDataParams(model.JsonKeyPath);
                        if (parsedJSonDataFromFile != null)
                        {
                            if (parsedJSonDataFromFile.ServiceAccountEmail != null)
                            {
                                model.ServiceAccountEmailAddress = parsedJSonDataFromFile.ServiceAccountEmail;
                            }

                            if (parsedJSonDataFromFile.FileName != null)
                            {
                                model.JsonKeyPath = parsedJSonDataFromFile.FileName;
                            }
                        }
                        break;
                }

                // set the username dependent on the admin username, and write to the Test user name field
                model.TestUsername = model.AdminUsername;

                // After this step BaseDomainName always equals DomainName, including when it was
                // empty.
                if (string.IsNullOrEmpty(model.BaseDomainName) || !model.BaseDomainName.Equals(model.DomainName))
                {
                    model.BaseDomainName = model.DomainName;
                }

                // Set platform for  source and destination connections
                if (model.ConnectionType == PlatformConnectionType.Source && model.Platform == 0)
                {
                    model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.GoogleAppsMigration;
                }
                else if (model.ConnectionType == PlatformConnectionType.Destination && model.Platform == 0)
                {
                    model.Platform = (int)mireza.Migration.Core.MigrationPlatformImport.GoogleApps;
                }

                // Call the base post method first to record new connections that were successfully created so we can fetch it's id
                response = base.Post(model);

                // The key file is handled only after a successful save because it needs the new
                // id; otherwise the base response is returned as it is.
                if (response != null && response.Success)
                {
                    model.Id = response.Value;  // set the newly created id from base persist call

                    switch (model.GoogleAuthenticationMethod)
                    {
                        case GoogleAuthenticationMethod.P12:
                            // The property is looked up by name so that
                            // ReadConfigSettingFileProperty can read its settings, together with
                            // the connection type, to get the encryption key.
                            var fileProp = model.GetType().GetProperty("PrivateKeyPath");
                            var encryptionKey = ReadConfigSettingFileProperty(fileProp, model.ConnectionType);
                            UpdatePlatformConnectionFile(filePath, model.Id, encryptionKey);
                            break;
                        case GoogleAuthenticationMethod.Json:
                            var jsonFileProp = model.GetType().GetProperty("JsonKeyPath");
                            var jsonEncryptionKey = ReadConfigSettingFileProperty(jsonFileProp, model.ConnectionType);
                            // Uses filePath, the path captured before JsonKeyPath could be
                            // replaced by the parsed file name.
                            UpdatePlatformConnectionFileJson(filePath, model.Id, jsonEncryptionKey);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                _dependencies.AuditManager.AuditError(AuditMessage.Create(AuditMessageConstants.PostConnectionAction, AuditKeyTypeConstants.Connection), ex);

                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            // This is null only if the base Post returned null, because response starts as null
            // and is assigned only from that call.
            return response;
        }
    }
}
