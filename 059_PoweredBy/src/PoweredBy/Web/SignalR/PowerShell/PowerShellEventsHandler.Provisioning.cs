using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.PowerShell;
using mireza.Migration.PowerShell.Scripts;
using Newtonsoft.Json;
using PoweredBy.Common.Notification;
using System;

namespace PoweredBy.Web.SignalR.PowerShell
{
    /// <summary>
    /// The two functions whose output Handle post-processes: the mailbox provisioning in Exchange
    /// Online (its output is the script's log, reported to the user) and the Azure application
    /// provisioning (its output is the application, written into the import or export settings).
    /// </summary>
    public partial class PowerShellEventsHandler
    {
        private ActionResult<PowerShellReturnOutput> ExchangeOnlineEmailProvisioning(StopPowerShellFunction message)
        {
            string output = message.Output?.Value?.Value;
            try
            {
                if (message.Output?.Status != null && !message.Output.Status.Success)
                {
                    throw new PowerShellException(message.Output.Status.Message ?? "The Exchange Online provisioning script failed");
                }

                CreateAndPublishNotification("Exchange Online provisioning", "The mailboxes have been provisioned.",
                    NotificationType.Success, NotificationLevel.User);
                return new ActionResult<PowerShellReturnOutput>
                {
                    Status = new Status { Success = true },
                    Value = new PowerShellReturnOutput { Value = output }
                };
            }
            catch (Exception ex)
            {
                return GetActionResult(ex, output, CreateAndPublishNotification("Exchange Online provisioning", ex.Message,
                    NotificationType.Error, NotificationLevel.User));
            }
        }

        private ActionResult<PowerShellReturnOutput> AzureAppProvisioning(StopPowerShellFunction message)
        {
            string output = message.Output?.Value?.Value;
            try
            {
                if (message.Output?.Status != null && !message.Output.Status.Success)
                {
                    throw new PowerShellException(message.Output.Status.Message ?? "The Azure application script failed");
                }

                if (string.IsNullOrWhiteSpace(output))
                {
                    throw new PowerShellException("The Azure application script returned no application");
                }

                bool isImport = ExtractParam<bool>(message, PowerShellFunctions.Keys.IS_IMPORT, true);
                bool isDelegated = message.ContextParameters != null
                    && message.ContextParameters.ContainsKey(PowerShellFunctions.Keys.IS_DELEGATED)
                    && ExtractParam<bool>(message, PowerShellFunctions.Keys.IS_DELEGATED, true);
                string clientId;
                if (isDelegated)
                {
                    var delegatedApp = JsonConvert.DeserializeObject<AzureAppResultDelegated>(output);
                    ThrowIf.Argument.IsEmpty(delegatedApp?.ClientId, "ClientId");
                    ProcessAzureAppResult(delegatedApp, isImport);
                    clientId = delegatedApp.ClientId;
                }
                else
                {
                    var azureApp = JsonConvert.DeserializeObject<AzureAppResult>(output);
                    ThrowIf.Argument.IsEmpty(azureApp?.ClientId, "ClientId");
                    ProcessAzureAppResult(azureApp, isImport);
                    clientId = azureApp.ClientId;
                }

                var notification = CreateAndPublishNotification("Azure application", "The Azure application has been created.",
                    NotificationType.Success, NotificationLevel.User);
                return new PoweredBy.Web.Models.Notifications.NotificationActionResult<PowerShellReturnOutput>(notification, this._dependencies.LocalizationProvider)
                {
                    Status = new Status { Success = true },
                    Value = new PowerShellReturnOutput { Value = clientId }
                };
            }
            catch (Exception ex)
            {
                return GetActionResult(ex, output, CreateAndPublishNotification("Azure application", ex.Message,
                    NotificationType.Error, NotificationLevel.User));
            }
        }
    }
}
