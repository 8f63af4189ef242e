/*
 * Handles Google Cloud Storage connections, authenticated by either a P12 private key file or a
 * JSON key file. Get returns only the file name of the active method's key, blanks the other
 * method's path, and for an unsaved connection sets the platform and type for the requested side.
 * Post fills fields from the parsed JSON key, sets the test user name and base domain, and
 * defaults the platform before calling the base Post. Only when the save succeeds does it pass the
 * key file, the new id and an encryption key read for the matching property to the base class. Any
 * exception, including one from the base Post, becomes a logged and audited server error.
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
    public class ConnectionsGoogleCloudStorageController : StandardConnectionsController<ConnectionDetailsGoogleCloudStorageModel>
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(ConnectionsGoogleCloudStorageController));

        public ConnectionsGoogleCloudStorageController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.User)]
        [AuditAction("Audit_Get_Connection_Action", "GoogleCloudStorage")]
        public override ActionResult<ConnectionDetailsGoogleCloudStorageModel> Get(int id = 0, PlatformConnectionType platformConnectionType = PlatformConnectionType.Source)
        {
            var requestResult = base.Get(id, platformConnectionType);

            // Only the file name reaches the client, so a stored dir/keys/a.json comes back as
            // a.json. The path of the method that is not in use is emptied.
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

            // For an Id of 0, a Source request gets the export platform; every other requested
            // type gets the import platform and the Destination type.
            if (requestResult.Value.Id == 0)
            {
                if (platformConnectionType == PlatformConnectionType.Source)
                {
                    requestResult.Value.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.GoogleCloudStorage;
                    requestResult.Value.ConnectionType = PlatformConnectionType.Source;
                }
                else
                {
                    requestResult.Value.Platform = (int)mireza.Migration.Core.MigrationPlatformImport.GoogleCloudStorage;
                    requestResult.Value.ConnectionType = PlatformConnectionType.Destination;
                }
            }

            return requestResult;
        }

        [AuthorizeAction(AccessLevel.User)]
        [AuditAction("Audit_Post_Connection_Action", "GoogleCloudStorage")]
        public override NotificationActionResult<int> Post(ConnectionDetailsGoogleCloudStorageModel model)
        {
            // Keeps the key path as received, because JsonKeyPath may be replaced by the parsed
            // file name before the key file is handled after the save.
            var filePath = string.Empty;
            // Left unassigned: every path that reaches the final return has already set it from
            // the base Post.
            NotificationActionResult<int> response;

            try
            {
                switch (model.GoogleAuthenticationMethod)
                {
                    case GoogleAuthenticationMethod.P12:
                        filePath = model.PrivateKeyPath;
                        break;
                    case GoogleAuthenticationMethod.Json:
                        filePath = model.JsonKeyPath;

                        // Values found in the key file replace the service account address and the
                        // key path; a null field keeps the model's own value.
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

                if (string.IsNullOrEmpty(model.BaseDomainName) || !model.BaseDomainName.Equals(model.DomainName))
                {
                    model.BaseDomainName = model.DomainName;
                }

                // Set platform for source and destination connections
                if (model.ConnectionType == PlatformConnectionType.Source && model.Platform == 0)
                {
                    model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.GoogleCloudStorage;
                }
                else if (model.ConnectionType == PlatformConnectionType.Destination && model.Platform == 0)
                {
                    model.Platform = (int)mireza.Migration.Core.MigrationPlatformImport.GoogleCloudStorage;
                }

                // Call the base post method first to record new connections that were successfully created so we can fetch its id
                response = base.Post(model);

                if (response != null && response.Success)
                {
                    // The file steps below need this id, which is why they run only after a
                    // successful save.
                    model.Id = response.Value;  // set the newly created id from base persist call

                    switch (model.GoogleAuthenticationMethod)
                    {
                        case GoogleAuthenticationMethod.P12:
                            // The property is looked up by name so ReadConfigSettingFileProperty
                            // can read its settings for this connection type and return the
                            // encryption key.
                            var fileProp = model.GetType().GetProperty("PrivateKeyPath");
                            var encryptionKey = ReadConfigSettingFileProperty(fileProp, model.ConnectionType);
                            UpdatePlatformConnectionFile(filePath, model.Id, encryptionKey);
                            break;
                        case GoogleAuthenticationMethod.Json:
                            var jsonFileProp = model.GetType().GetProperty("JsonKeyPath");
                            var jsonEncryptionKey = ReadConfigSettingFileProperty(jsonFileProp, model.ConnectionType);
                            // filePath holds the client's original JSON key path, not the parsed
                            // file name now stored in JsonKeyPath.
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

            // Returns the base response unchanged, whether or not the save succeeded.
            return response;
        }
    }
}
