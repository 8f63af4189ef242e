using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.PowerShell;
using mireza.Migration.PowerShell.Scripts;
using Newtonsoft.Json;
using PoweredBy.Common.Notification;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Web.Models.Notifications;
using System;
using System.Collections.Generic;

namespace PoweredBy.Web.Utils
{
    /// <summary>
    /// The results of the functions that return the Azure application made for Office 365: the
    /// function's output is the application (AzureAppResult, or AzureAppResultDelegated when the
    /// run was started as delegated), which is written into the configuration or, when the run
    /// belongs to a platform connection, into that connection's settings.
    /// </summary>
    public partial class PowerShellUtil
    {
        private ActionResult<PowerShellReturnOutput> GetAzureAppFor_ExportOffice365(StopPowerShellFunction result)
        {
            return GetAzureAppForOffice365(result, false);
        }

        private ActionResult<PowerShellReturnOutput> GetAzureAppFor_ImportOffice365(StopPowerShellFunction result)
        {
            return GetAzureAppForOffice365(result, true);
        }

        private ActionResult<PowerShellReturnOutput> GetAzureAppForOffice365(StopPowerShellFunction result, bool isImport)
        {
            string output = result.Output?.Value?.Value;
            INotification notif = null;
            try
            {
                if (result.Output?.Status != null && !result.Output.Status.Success)
                {
                    throw new PowerShellException(result.Output.Status.Message ?? "The Azure application script failed");
                }

                if (string.IsNullOrWhiteSpace(output))
                {
                    throw new PowerShellException("The Azure application script returned no application");
                }

                bool isDelegated = result.ContextParameters != null
                    && result.ContextParameters.ContainsKey(PowerShellFunctions.Keys.IS_DELEGATED)
                    && GetContextParameter<bool>(result, PowerShellFunctions.Keys.IS_DELEGATED, true);
                string clientId;
                if (isDelegated)
                {
                    var delegatedApp = JsonConvert.DeserializeObject<AzureAppResultDelegated>(output);
                    ThrowIf.Argument.IsEmpty(delegatedApp?.ClientId, "ClientId");
                    SetAzureAppResultInConfiguration(delegatedApp, isImport, result.PlatformConnectionId);
                    clientId = delegatedApp.ClientId;
                }
                else
                {
                    var azureApp = JsonConvert.DeserializeObject<AzureAppResult>(output);
                    ThrowIf.Argument.IsEmpty(azureApp?.ClientId, "ClientId");
                    if (result.PlatformConnectionId > 0)
                    {
                        SetAzureAppResultInPlatformConnection(azureApp, isImport, result.PlatformConnectionId);
                    }
                    else
                    {
                        SetAzureAppResultInConfiguration(azureApp, isImport, result.ConfigurationId, result.UserId);
                    }

                    clientId = azureApp.ClientId;
                }

                notif = NotificateResult("Azure application", "The Azure application has been created.", NotificationType.Success,
                    result.UserId, result.ConfigurationId, null, null, NotificationLevel.User);
                return new NotificationActionResult<PowerShellReturnOutput>(notif, _localizationProvider)
                {
                    Status = new Status { Success = true },
                    Value = new PowerShellReturnOutput { Value = clientId }
                };
            }
            catch (Exception ex)
            {
                try
                {
                    notif = NotificateResult("Azure application", ex.Message, NotificationType.Error,
                        result.UserId, result.ConfigurationId, null, null, NotificationLevel.User);
                }
                catch (Exception notifyEx)
                {
                    Logger.Error(notifyEx, "The Azure application result could not be notified");
                }

                return GeneratePowerShellError(ex, output, notif);
            }
        }
    }
}
