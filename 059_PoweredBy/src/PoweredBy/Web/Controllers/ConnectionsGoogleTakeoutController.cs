/*
 * Serves and saves Google Takeout connection records on top of StandardConnectionsController. Get
 * trims the stored key path for the chosen authentication method to its file name and, for an
 * unsaved record, sets Platform 37 and Export. Post takes the service account e-mail and file name
 * from an uploaded JSON key, copies TestUsername and aligns BaseDomainName, fills Platform when it
 * is missing, and saves through the base. After a successful save it passes the original key path
 * and the returned Id to the base's file-update helpers.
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
    public class ConnectionsGoogleTakeoutController : StandardConnectionsController<ConnectionDetailsGoogleTakeoutModel>
    {
        public ConnectionsGoogleTakeoutController(ICommonWebDependencies dependencies)
            : base(dependencies)
        {

        }

        /// <summary>
        /// Static logger shared by every instance and used in Post's catch block.
        /// </summary>
        private static readonly ILogger _logger = LogManager.GetLogger(nameof(ConnectionsGoogleTakeoutController));
        /// <summary>
        /// Gets a connection method
        /// </summary>
        /// <param name="id">unique identifier</param>
        /// <param name="platformConnectionType">whether it is import or export</param>
        /// <returns>connection details</returns>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Get_Connection_Action", "GoogleTakeout")]
        public override ActionResult<ConnectionDetailsGoogleTakeoutModel> Get(int id = 0, PlatformConnectionType platformConnectionType = PlatformConnectionType.Export)
        {
            var result = base.Get(id, platformConnectionType);
            // Only the selected method's path is kept, as a bare file name, e.g.
            // "C:\keys\svc.json" becomes "svc.json" and PrivateKeyPath is emptied.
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

            // A new record becomes Export with Platform 37 whatever platformConnectionType was
            // requested.
            if (result.Value.Id == 0)
            {
                result.Value.Platform = 37;
                result.Value.ConnectionType = PlatformConnectionType.Export;
            }

            return result;
        }

        /// <summary>
        /// Adds a connection method
        /// </summary>
        /// <param name="model">connection details</param>
        /// <returns>errors</returns>
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Post_Connection_Action", "GoogleTakeout")]
        public override NotificationActionResult<int> Post(ConnectionDetailsGoogleTakeoutModel model)
        {
            // Holds the client's key path before JsonKeyPath can be replaced by the parsed file
            // name, so the file update after the save uses the path as sent.
            var privateKeyPath = string.Empty;
            NotificationActionResult<int> result = null;
            try
            {
                // Methods other than P12Key and JsonKeyFile leave privateKeyPath empty and skip
                // the file update later.
                switch (model.GoogleAuthenticationMethod)
                {
                    case GoogleAuthenticationMethod.P12Key:
                        privateKeyPath = model.PrivateKeyPath;
                        break;
                    case GoogleAuthenticationMethod.JsonKeyFile:
                        privateKeyPath = model.JsonKeyPath;
                        // A null parse result or null fields keep the client's values; otherwise
                        // the parsed e-mail and file name overwrite them.
                        var jsonKeyData = GetParsedJsonFileDataParams(model.JsonKeyPath);
                        if (jsonKeyData != null)
                        {
                            if (jsonKeyData.ServiceAccountEmail != null)
                            {
                                model.ServiceAccountEmailAddress = jsonKeyData.ServiceAccountEmail;
                            }
                            if (jsonKeyData.FileName != null)
                            {
                                model.JsonKeyPath = jsonKeyData.FileName;
                            }
                        }
                        break;
                }

                model.TestUsername = model.AdminUsername;
                // BaseDomainName ends equal to DomainName, replaced when empty or when the
                // case-sensitive comparison finds a difference.
                if (string.IsNullOrEmpty(model.BaseDomainName) || !model.BaseDomainName.Equals(model.DomainName))
                {
                    model.BaseDomainName = model.DomainName;
                }

                // Platform 37 is filled only for an Export connection whose Platform is still 0; a
                // nonzero value from the client, or any other connection type, is kept.
                if (model.ConnectionType == PlatformConnectionType.Export &&
                    model.Platform == 0)
                {
                    model.Platform = 37;
                }

                result = base.Post(model);

                // The file helpers need the Id returned by the save, so they run only when the
                // save succeeds.
                if (result != null && result.Success)
                {
                    model.Id = result.Value;
                    switch (model.GoogleAuthenticationMethod)
                    {
                        case GoogleAuthenticationMethod.P12Key:
                            // The PropertyInfo for PrivateKeyPath and the connection type go to
                            // ReadConfigSettingFileProperty; its value, the captured path and the
                            // new Id go to UpdatePlatformConnectionFile.
                            var privateKeyPathInfo = model.GetType().GetProperty(nameof(model.PrivateKeyPath));
                            var privateKeyPathValue = ReadConfigSettingFileProperty(privateKeyPathInfo, model.ConnectionType);
                            UpdatePlatformConnectionFile(privateKeyPath, model.Id, privateKeyPathValue);

                            break;
                        case GoogleAuthenticationMethod.JsonKeyFile:
                            // Same sequence for the JSON key, through the JsonKeyPath property and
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
                // Exceptions from any step, including the save, are logged and audited, and the
                // client receives only the generic server error keys.
                _logger.Error(ex);
                _dependencies.AuditManager.AuditError(AuditMessage.Create(AuditMessages.UnknownError, "GoogleTakeoutConnection"), ex, null);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            // The method returns the result of the base.Post call above.
            return result;
        }
    }
}
