/*
 * Serves and saves Google Vault connection records on top of StandardConnectionsController,
 * supporting both Export and Import. Get trims the stored key path for the chosen authentication
 * method to a file name and gives an unsaved record a connection type and platform based on the
 * requested type. Post extracts the service account e-mail and file name from an uploaded JSON
 * key, aligns TestUsername and BaseDomainName, fills a missing platform from the connection type,
 * and saves through the base. After a successful save it hands the original key path and the
 * returned Id to the base's file-update helpers.
 */
using Newtonsoft.Json;
using NLog;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using System;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using PoweredBy.Common.Models;
using PoweredBy.Web.Common;
using System.IO;
using System.Reflection;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsGoogleVaultController : StandardConnectionsController<ConnectionDetailsGoogleVaultModel>
    {
        public ConnectionsGoogleVaultController(ICommonWebDependencies dependencies)
            : base(dependencies)
        {

        }

        /// <summary>
        /// Static logger shared by every instance and used in Post's catch block.
        /// </summary>
        private static readonly ILogger _logger = LogManager.GetLogger(nameof(ConnectionsGoogleVaultController));
        /// <summary>
        /// Gets a connection method
        /// </summary>
        /// <param name="id">unique identifier</param>
        /// <param name="platformConnectionType">whether it is import or export</param>
        /// <returns>connection details</returns>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Get_Connection_Action", "GoogleVault")]
        public override ActionResult<ConnectionDetailsGoogleVaultModel> Get(int id = 0, PlatformConnectionType platformConnectionType = PlatformConnectionType.Export)
        {
            var result = base.Get(id, platformConnectionType);
            // Only the path for the selected method survives, reduced to its file name, e.g.
            // "C:\keys\svc.p12" becomes "svc.p12" and JsonKeyPath is emptied; an empty path leaves
            // both fields as loaded.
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

            // For an unsaved record, Export gives Platform 32, and any other requested type,
            // Administration included, becomes Import with Platform 1.
            if (result.Value.Id == 0)
            {
                if (platformConnectionType == PlatformConnectionType.Export)
                {
                    result.Value.Platform = 32;
                    result.Value.ConnectionType = PlatformConnectionType.Export;
                }
                else
                {
                    result.Value.Platform = 1;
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
        [AuditAction("Audit_Post_Connection_Action", "GoogleVault")]
        public override NotificationActionResult<int> Post(ConnectionDetailsGoogleVaultModel model)
        {
            // Captured before JsonKeyPath may be overwritten by the parsed file name, so the
            // post-save file update still gets the path the client sent.
            var privateKeyPath = string.Empty;
            NotificationActionResult<int> result = null;
            try
            {
                // Methods other than P12Key and JsonKeyFile leave privateKeyPath empty and get no
                // file update.
                switch (model.GoogleAuthenticationMethod)
                {
                    case GoogleAuthenticationMethod.P12Key:
                        privateKeyPath = model.PrivateKeyPath;
                        break;
                    case GoogleAuthenticationMethod.JsonKeyFile:
                        privateKeyPath = model.JsonKeyPath;
                        // A null parse result or null fields keep the client's values; otherwise
                        // the parsed e-mail and file name replace them.
                        var jsonKeyData = GetParsedJsonFileDataParams(model.JsonKeyPath);
                        if (jsonKeyData != null)
                        {
                            if (jsonKeyData?.ServiceAccountEmail != null)
                            {
                                model.ServiceAccountEmailAddress = jsonKeyData.ServiceAccountEmail;
                            }
                            if (jsonKeyData?.FileName != null)
                            {
                                model.JsonKeyPath = jsonKeyData.FileName;
                            }
                        }
                        break;
                }

                model.TestUsername = model.AdminUsername;
                // BaseDomainName ends equal to DomainName, replaced when empty or when the
                // case-sensitive comparison differs.
                if (string.IsNullOrEmpty(model.BaseDomainName) || !model.BaseDomainName.Equals(model.DomainName))
                {
                    model.BaseDomainName = model.DomainName;
                }

                // These defaults match Get, with 32 for Export and 1 for Import, and apply only
                // while Platform is 0; other connection types keep 0, and a nonzero value from the
                // client is kept.
                if (model.ConnectionType == PlatformConnectionType.Export &&
                    model.Platform == 0)
                {
                    model.Platform = 32;
                }
                else if (model.ConnectionType == PlatformConnectionType.Import &&
                         model.Platform == 0)
                {
                    model.Platform = 1;
                }

                result = base.Post(model);

                // The file updates depend on the Id returned by the save, so they run only when it
                // succeeds; otherwise the result is returned as is.
                if (result != null && result.Success)
                {
                    model.Id = result.Value;
                    switch (model.GoogleAuthenticationMethod)
                    {
                        case GoogleAuthenticationMethod.P12Key:
                            // The PropertyInfo for PrivateKeyPath and the connection type go to
                            // ReadConfigSettingFileProperty, and its value, the captured path and
                            // the new Id go to UpdatePlatformConnectionFile.
                            var privateKeyPathInfo = model.GetType().GetProperty(nameof(model.PrivateKeyPath));
                            var privateKeyPathValue = ReadConfigSettingFileProperty(privateKeyPathInfo, model.ConnectionType);
                            UpdatePlatformConnectionFile(privateKeyPath, model.Id, privateKeyPathValue);

                            break;
                        case GoogleAuthenticationMethod.JsonKeyFile:
                            // Same sequence for the JSON key, through JsonKeyPath and
                            // UpdatePlatformConnectionFileJson.
                            var serviceAccountKeyPathInfo = model.GetType().GetProperty(nameof(model.JsonKeyPath));
                            var serviceAccountKeyPathValue = ReadConfigSettingFileProperty(serviceAccountKeyPathInfo, model.ConnectionType);
                            UpdatePlatformConnectionFileJson(privateKeyPath, model.Id, serviceAccountKeyPathValue);

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from mapping, saving or file updating are logged and audited, and the
                // client receives only a generic server error.
                _logger.Error(ex);
                _dependencies.AuditManager.AuditError(AuditMessage.Create(AuditMessages.UnknownError, "GoogleVaultConnection"), ex, null);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            // The method returns the result of the save above.
            return result;
        }
    }
}
