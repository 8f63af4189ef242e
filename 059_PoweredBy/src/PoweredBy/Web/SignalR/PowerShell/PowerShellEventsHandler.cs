/*
 * Handles StopPowerShellFunction messages from NServiceBus, turns each into a
 * PowerShellEventResult and pushes it to connected browsers through IWebEventsToBrowser. The
 * Function name in the message context decides how the output is post-processed, and unrecognised
 * names pass the raw output through. The private helpers do the supporting work:
 * ProcessAzureAppResult writes Azure app credentials into the import or export advanced Office
 * configuration, ExtractParam reads required values returned by the script, and GetActionResult
 * and CreateAndPublishNotification build failure results and user notifications. All
 * configuration, file, localization and notification work goes through ICommonWebDependencies.
 */
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using Newtonsoft.Json;
using NLog;
using NServiceBus;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using PoweredBy.Common.User;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using mireza.Migration.PowerShell;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;

namespace PoweredBy.Web.SignalR.PowerShell
{
    /// <summary>
    /// Handler to process events from damainprovision.ps1
    /// </summary>
    public partial class PowerShellEventsHandler :
        IHandleMessages<StopPowerShellFunction>
    {
        /// <summary>
        /// Receives the finished result: OnPowerShellStopped is called once for each message that
        /// completes Handle.
        /// </summary>
        private readonly IWebEventsToBrowser _eventsToBrowser;
        /// <summary>
        /// Bundle of services (configuration provider, file and location managers, notifications,
        /// localization, user info) that every helper here reaches through.
        /// </summary>
        private readonly ICommonWebDependencies _dependencies;

        public PowerShellEventsHandler(
            IWebEventsToBrowser eventsToBrowser,
            ICommonWebDependencies dependencies)
        {
            // Both dependencies are required, so a null argument throws at construction, before
            // any message is handled.
            this._eventsToBrowser = eventsToBrowser ?? throw new ArgumentNullException(nameof(eventsToBrowser));
            this._dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
        }

        private static readonly Logger Logger = LogManager.GetLogger("PowerShellEventsHandler");

        /// <summary>
        /// The <see cref="T:NServiceBus.IHandleMessages`1" /> (<seealso cref="T:NServiceBus.Sagas.IHandleSagas`1" />,
        /// <seealso cref="T:NServiceBus.IHandleTimeouts`1" />,
        /// <seealso cref="T:NServiceBus.Sagas.IHandleSagaNotFound" />,
        /// <seealso cref="T:NServiceBus.Sagas.IHandleMessages`1" />) implementation
        /// that will process an incoming <see cref="T:NServiceBus.IMessage" />
        /// </summary>
        /// <param name="message">The <see cref="T:NServiceBus.IMessage" /> to Process</param>
        public void Handle(StopPowerShellFunction message)
        {
            Logger.Debug("New PowerShellEventsHandler message received");

            // The result carries the message's Id and ConfigurationId, and only Output differs
            // between the cases below.
            var e = new PowerShellEventResult(){EventId = message.Id, ConfigurationId = message.ConfigurationId};

            // Matching is exact and case-sensitive, so "azureappprovisioning" falls to the default
            // branch and its output is forwarded unchanged. An exception from either provisioning
            // branch leaves this method before OnPowerShellStopped, so no result is pushed for
            // that message.
            switch (message.Context.Function)
            {
                case "ExchangeOnlineEmailProvisioning":
                    e.Output= this.ExchangeOnlineEmailProvisioning(message);
                    break;
                case "AzureAppProvisioning":
                    e.Output = this.AzureAppProvisioning(message);
                    break;
                default:
                    e.Output = message.Output;
                    break;
            }

            this._eventsToBrowser.OnPowerShellStopped(e);
        }

        /// <summary>
        /// Process result for each case when invoking Azure App provisioning and it's modules
        /// </summary>
        /// <param name="e"></param>
        /// <param name="isImport"></param>
        private void ProcessAzureAppResult(AzureAppResult e, bool isImport)
        {
            // Delete .pfx files stored by powershell provider
            var destinationPath = Path.ChangeExtension(e.CertificatePath, "pfx");
            // The .pfx file next to the reported certificate path is deleted first.
            // ChangeExtension replaces only the last extension, so C:\certs\app.cer gives
            // C:\certs\app.pfx.
            this._dependencies.LocationManager.DeleteFile(destinationPath);

            // Create new folder
            var certificateFolder = isImport ? "ms_graph_private" : "ms_graph_private_export";
            // The certificate path goes to UpdateConfigurationFile with a folder chosen by
            // direction. The path it returns, not e.CertificatePath, is what gets saved below.
            var certificatePath = this._dependencies.ConfigurationFileManager.UpdateConfigurationFile(e.CertificatePath, certificateFolder, true);

            // Update configuration
            if (isImport)
            {
                // Read-modify-write: the whole OfficeImportAdvanced section is loaded, its three
                // Graph fields are replaced and the section is saved back. The export branch does
                // the same on OfficeExportAdvanced.
                var service = this._dependencies.ConfigurationProvider.GetConfiguration<OfficeImportAdvanced>();
                service.MicrosoftGraphClientId = e.ClientId;
                service.MicrosoftGraphPfxCertificatePath = certificatePath;
                service.MicrosoftGraphPfxCertificatePassword = e.CertificatePassword;
                this._dependencies.ConfigurationProvider.SaveConfiguration(service);
            }
            else
            {
                var service = this._dependencies.ConfigurationProvider.GetConfiguration<OfficeExportAdvanced>();
                service.MicrosoftGraphClientId = e.ClientId;
                service.MicrosoftGraphPfxCertificatePath = certificatePath;
                service.MicrosoftGraphPfxCertificatePassword = e.CertificatePassword;
                this._dependencies.ConfigurationProvider.SaveConfiguration(service);
            }
        }

        /// <summary>
        /// Delegated variant: it stores a client id and secret instead of a certificate and touches
        /// no files. Only the import side is handled; the other call throws NotSupportedException
        /// without saving anything.
        /// </summary>
        private void ProcessAzureAppResult(AzureAppResultDelegated e, bool isImport)
        {
            // Update configuration
            if (isImport)
            {
                var service = this._dependencies.ConfigurationProvider.GetConfiguration<OfficeImportAdvanced>();
                service.MicrosoftGraphClientIdDelegated = e.ClientId;
                service.MicrosoftGraphClientSecret = e.ClientSecret;
                this._dependencies.ConfigurationProvider.SaveConfiguration(service);
            }
            else
            {
                throw new NotSupportedException("Delegated authentication is not supported for import in Exchange Advanced.");
            }
        }

        /// <summary>
        /// Extract anonymous type parameter from PowerShellReturnOutput context parameters. Throw an exception if parameter is not found.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="e"></param>
        /// <param name="paramName"></param>
        /// <returns></returns>
        /// <exception cref="PowerShellException"></exception>
        private T ExtractParam<T>(StopPowerShellFunction e, string paramName, bool isDictionary)
        {
            // isDictionary picks the lookup table: true searches ContextParameters and false
            // searches Context.Parameters. A missing key throws PowerShellException naming both
            // locations.
            if (!(isDictionary ? e.ContextParameters : e.Context.Parameters).TryGetValue(paramName, out var paramValue))
                throw new PowerShellException("The astrix script is missing required parameter in the return output. Values: output.Context.Parameters." + paramName +" or output.ContextParameters."+paramName);
            // The found value is cast straight to T, so the caller's T must match the stored
            // value.
            return (T) paramValue;
        }

        /// <summary>
        /// Generate and format error message, create notification if supplied, and return ejecutar action result for the view.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="logOutput"></param>
        /// <param name="notification"></param>
        /// <returns></returns>
        private ActionResult<PowerShellReturnOutput> GetActionResult(Exception ex, string logOutput, INotification notification = null)
        {
            // The full exception goes to the log, while the returned result exposes only
            // ex.Message and the script's log output.
            Logger.Error(ex, "Error processing result.");

            // With a notification the result is a NotificationActionResult that also carries the
            // localization provider. Both variants report Success as false.
            if (notification != null)
            {
                return new NotificationActionResult<PowerShellReturnOutput>(notification, this._dependencies.LocalizationProvider)
                {
                    Status = new Status {Success = false, Message = ex.Message},
                    Value = new PowerShellReturnOutput() {Value = logOutput},
                };
            }

            return new ActionResult<PowerShellReturnOutput>()
            {
                Status = new Status { Success = false, Message = ex.Message },
                Value = new PowerShellReturnOutput() { Value = logOutput },
            };
        }

        /// <summary>
        /// Create, store and publish notification mesage object.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="notificationType"></param>
        /// <param name="notificationLevel"></param>
        /// <returns></returns>
        private INotification CreateAndPublishNotification(string title, string description, PoweredBy.Common.Notification.NotificationType notificationType, MelveVia.Grpc.Common.Models.Enums.NotificationLevel notificationLevel)
        {
            // Title and description become separate NotificationMessage objects, each created with
            // a null second argument.
            var primaryMessage = NotificationMessage.Create(title, null);
            var descriptionMessage = NotificationMessage.Create(description, null);
            // The builder is bound to the current user info provider, and the notification gets
            // MetaType.None.
            var notification = this._dependencies.NotificationManager
                .CreateBuilder(this._dependencies.UserInfoProvider)
                .Create(primaryMessage, descriptionMessage, level: notificationLevel, type: notificationType, metaType: PoweredBy.Common.Notification.MetaType.None);
            // The notification is published before it is returned, so callers get one that is
            // already published, for example to pass on to GetActionResult.
            notification.Publish();
            return notification;
        }
    }
}
