/*
 * Turns the outcome of a PowerShell function run into a PowerShellEventResult and stores Azure app
 * credentials produced by such runs. GetPowerShellResult dispatches on the function name. The
 * private helpers write a certificate path, client id and password or secret either into the
 * Office import or export configuration or into an encrypted platform connection.
 * GetContextParameter reads named inputs of a run, NotificateResult publishes a notification, and
 * GeneratePowerShellError builds a failed ActionResult that can carry that notification.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Services.Services;
using mireza.Common;
using mireza.Migration.PowerShell;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.Notification;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Localization;
using PoweredBy.Web.Models.Notifications;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace PoweredBy.Web.Utils
{
    public partial class PowerShellUtil : IPowerShellUtil
    {
        /// <summary>
        /// Collaborators supplied by the constructor, which rejects any null with
        /// ArgumentNullException, so every field is non-null once an instance exists.
        /// </summary>
        private readonly INotificationManager _notificationManager;
        private readonly ILocalizationProvider _localizationProvider;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly IStorageLocationManager _locationManager;
        private readonly IConfigurationFilesManager _configurationFileManager;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly IPlatformConnectionProvider _connectionProvider;
        private readonly IPlatformConnectionFilesManager _connectionFileManager;
        private readonly IConnectionEncryption _connectionEncryption;

        /// <summary>
        /// All nine dependencies are required; the first null argument, in parameter order, stops
        /// construction and is named in the exception.
        /// </summary>
        public PowerShellUtil(INotificationManager notificationManager,
                                     ILocalizationProvider localizationProvider,
                                     IUserInfoProvider userInfoProvider,
                                     IStorageLocationManager locationManager,
                                     IConfigurationFilesManager configurationFileManager,
                                     IConfigurationProvider configurationProvider,
                                     IPlatformConnectionFilesManager connectionFileManager,
                                     IPlatformConnectionProvider connectionProvider,
                                     IConnectionEncryption connectionEncryption)
        {
            _notificationManager = notificationManager ?? throw new ArgumentNullException(nameof(notificationManager));
            _localizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            _locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            _configurationFileManager = configurationFileManager ?? throw new ArgumentNullException(nameof(configurationFileManager));
            _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
            _connectionFileManager = connectionFileManager ?? throw new ArgumentNullException(nameof(connectionFileManager));
            _connectionProvider = connectionProvider ?? throw new ArgumentNullException(nameof(connectionProvider));
            _connectionEncryption = connectionEncryption ?? throw new ArgumentNullException(nameof(connectionEncryption));
        }

        /// <summary>
        /// One static logger shared by every instance and named after the class.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("PowerShellUtil");

        /// <summary>
        /// Copies the run's Id and ConfigurationId into the event result, then picks the output
        /// according to the function name in result.Context.Function.
        /// </summary>
        public PowerShellEventResult GetPowerShellResult(StopPowerShellFunction result)
        {
            Logger.Debug("Retriving PowerShell result");
            var psResult = new PowerShellEventResult
            {
                EventId = result.Id,
                ConfigurationId = result.ConfigurationId
            };

            // Only the two Azure app function names get special handling. Any other name, a null
            // one included, passes the run's own Output through unchanged.
            switch (result.Context.Function)
            {
                case "GetAzureAppFor_ExportOffice365":
                    psResult.Output = GetAzureAppFor_ExportOffice365(result);
                    break;
                case "GetAzureAppFor_ImportOffice365":
                    psResult.Output = GetAzureAppFor_ImportOffice365(result);
                    break;
                default:
                    psResult.Output = result.Output;
                    break;
            }

            return psResult;
        }

        /// <summary>
        /// Stores an app-only Azure result in the Office import or export configuration identified
        /// by configurationId. Example: a CertificatePath of C:\tmp\app.cer gives C:\tmp\app.pfx,
        /// which is deleted first. The certificate is then handed to the configuration file manager
        /// under Configuration\OfficeImport or Configuration\OfficeExport. The configuration
        /// records the path that call returns, not the original one.
        /// </summary>
        private void SetAzureAppResultInConfiguration(AzureAppResult azureAppResult, bool isImport, Guid configurationId, Guid userId)
        {
            var pfxLocation = Path.ChangeExtension(azureAppResult.CertificatePath, ".pfx");

            _locationManager.DeleteFile(pfxLocation);

            string relativePath = isImport ? "Configuration\\OfficeImport" : "Configuration\\OfficeExport";

            var filePath = _configurationFileManager.UpdateConfigurationFile(azureAppResult.CertificatePath, relativePath, configurationId, userId, true);

            // Import and export use different configuration types that share the same three Graph
            // fields, so each branch loads, sets and saves its own type against configurationId.
            if (isImport)
            {
                var config = _configurationProvider.GetConfiguration<OfficeImportAdvanced>();
                config.MicrosoftGraphClientId = azureAppResult.ClientId;
                config.MicrosoftGraphPfxCertificatePath = filePath;
                config.MicrosoftGraphPfxCertificatePassword = azureAppResult.CertificatePassword;
                _configurationProvider.SaveConfiguration(config, configurationId);
            }
            else
            {
                var config = _configurationProvider.GetConfiguration<OfficeExportAdvanced>();
                config.MicrosoftGraphClientId = azureAppResult.ClientId;
                config.MicrosoftGraphPfxCertificatePath = filePath;
                config.MicrosoftGraphPfxCertificatePassword = azureAppResult.CertificatePassword;
                _configurationProvider.SaveConfiguration(config, configurationId);
            }

        }

        /// <summary>
        /// Same certificate handling as the configuration variant, but the result goes into the
        /// stored platform connection with the given connectionId.
        /// </summary>
        private void SetAzureAppResultInPlatformConnection(AzureAppResult azureAppResult, bool isImport, int connectionId)
        {
            var pfxLocation = Path.ChangeExtension(azureAppResult.CertificatePath, ".pfx");

            _locationManager.DeleteFile(pfxLocation);

            string relativePath = isImport ? "Configuration\\OfficeImport" : "Configuration\\OfficeExport";

            var filePath = _connectionFileManager.UpdatePlatformConnectionFile(azureAppResult.CertificatePath, connectionId, relativePath, true);

            var connectionEntry = _connectionProvider.GetPlatformConnection(connectionId);
            // Settings are held as encrypted JSON. They are decrypted before deserialising and,
            // below, serialised before being encrypted again, so the saved value keeps the same
            // form.
            var connectionDetails = JsonConvert.DeserializeObject<ConnectionDetailsOfficeModel>(_connectionEncryption.Decrypt(connectionEntry.Settings));

            connectionDetails.MicrosoftGraphClientId = azureAppResult.ClientId;
            connectionDetails.MicrosoftGraphPfxCertificatePath = filePath;
            connectionDetails.MicrosoftGraphPfxCertificatePassword = azureAppResult.CertificatePassword;

            connectionEntry.Settings = _connectionEncryption.Encrypt(JsonConvert.SerializeObject(connectionDetails));
            _connectionProvider.SaveConnection(connectionEntry);

        }

        /// <summary>
        /// Stores a delegated-permission Azure result, which only import supports. Export throws
        /// NotSupportedException before anything is read or saved.
        /// </summary>
        private void SetAzureAppResultInConfiguration(AzureAppResultDelegated azureAppResult, bool isImport, int connectionId)
        {
            if (!isImport)
            {
                throw new NotSupportedException("Office export delegated permissions not supported");
            }

            // A positive connectionId targets that platform connection. Zero or a negative id
            // falls through to the Office import configuration, which is saved with the overload
            // that takes no configuration id.
            if (connectionId > 0)
            {
                var connectionEntry = _connectionProvider.GetPlatformConnection(connectionId);
                var connectionDetails = JsonConvert.DeserializeObject<ConnectionDetailsOfficeModel>(_connectionEncryption.Decrypt(connectionEntry.Settings));

                connectionDetails.MicrosoftGraphClientIdDelegated = azureAppResult.ClientId;
                connectionDetails.MicrosoftGraphClientSecret = azureAppResult.ClientSecret;

                connectionEntry.Settings = _connectionEncryption.Encrypt(JsonConvert.SerializeObject(connectionDetails));
                _connectionProvider.SaveConnection(connectionEntry);
            }
            else
            {
                var config = _configurationProvider.GetConfiguration<OfficeImportAdvanced>();
                config.MicrosoftGraphClientIdDelegated = azureAppResult.ClientId;
                config.MicrosoftGraphClientSecret = azureAppResult.ClientSecret;
                _configurationProvider.SaveConfiguration(config);
            }

        }

        /// <summary>
        /// Reads a named input of the run, from ContextParameters for Azure app runs or from
        /// Context.Parameters otherwise. A missing name throws PowerShellException. A present value
        /// is cast directly to T, so a value of another type throws InvalidCastException; for
        /// example, a boxed int read as long.
        /// </summary>
        private T GetContextParameter<T>(StopPowerShellFunction result, string paramName, bool isAzureApp)
        {
            IDictionary<string, object> parameters = isAzureApp ? (IDictionary<string, object>)result.ContextParameters : result.Context.Parameters;
            if (!parameters.TryGetValue(paramName, out var value))
            {
                throw new PowerShellException($"No hay parametro con nombre '{paramName}'");
            }

            return (T)value;
        }

        /// <summary>
        /// Wraps title and message as notification messages and builds a notification for the user
        /// and configuration with MetaType.None. It then publishes the notification and returns it,
        /// in the form GeneratePowerShellError accepts.
        /// </summary>
        private INotification NotificateResult(string title, string message, NotificationType type, Guid userId, Guid configurationId, Guid? connectionId, Guid? tenantId, NotificationLevel notificationLevel)
        {
            var titleMessage = NotificationMessage.Create(title);
            var messageMessage = NotificationMessage.Create(message);
            // Guid.Empty is passed on as null for both connection and tenant; a null argument
            // stays null and any other id passes unchanged.
            var notif = _notificationManager
                .CreateBuilder(userId, configurationId, connectionId == Guid.Empty ? null : connectionId, tenantId == Guid.Empty ? null : tenantId)
                .Create(titleMessage, messageMessage, MetaType.None, notificationLevel, type);
            // Publishing happens here, so any notification returned to the caller has already been
            // published.
            notif.Publish();
            return notif;
        }

        /// <summary>
        /// Logs the exception, then returns a failed result with the exception message as its
        /// status and the raw output as its value. With a notification, this is a
        /// NotificationActionResult built with the localization provider; with null, it is a plain
        /// ActionResult with the same contents.
        /// </summary>
        private ActionResult<PowerShellReturnOutput> GeneratePowerShellError(Exception ex, string output, INotification notif)
        {
            Logger.Error(ex, "Error al obtener resultado resulatdo de PowerShell");
            if (notif != null)
            {
                return new NotificationActionResult<PowerShellReturnOutput>(notif, _localizationProvider)
                {
                    Status = new Status
                    {
                        Success = false,
                        Message = ex.Message
                    },
                    Value = new PowerShellReturnOutput
                    {
                        Value = output
                    }
                };
            }

            return new ActionResult<PowerShellReturnOutput>
            {
                Status = new Status
                {
                    Success = false,
                    Message = ex.Message
                },
                Value = new PowerShellReturnOutput
                {
                    Value = output
                }
            };

        }
    }
}
