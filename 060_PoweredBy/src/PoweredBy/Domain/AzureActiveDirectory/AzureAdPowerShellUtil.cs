/*
 * Turns a finished PowerShell run that set up an Azure AD application into a result event whose
 * output is the credentials as JSON. GetPowerShellResult picks a handler by the function named in
 * the run's context. The multi-tenant handler splits the raw output on "[EOL]" into a client id
 * and a certificate path, and reads the certificate password from the context parameters. The
 * single-tenant handler keeps the text after the script markers and passes it to a helper that
 * returns a client id and a secret. Both handlers throw AzureAdException for a failed or empty
 * run, otherwise publish a completion notification through the injected manager and return
 * success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Text.Json;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Services.Services;
using mireza.Common;
using mireza.Migration.PowerShell;
using Microsoft.Extensions.Logging;
using PoweredBy.Common.Notification;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;

namespace PoweredBy.Domain.AzureActiveDirectory;

public class AzureAdPowerShellUtil : IPowerShellUtil
{
    private readonly ILogger<AzureAdPowerShellUtil> _logger;
    private readonly INotificationManager _notificationManager;


    /// <summary>
    /// Both dependencies are required, so a null one throws ArgumentNullException when the object
    /// is built rather than when it is first used.
    /// </summary>
    public AzureAdPowerShellUtil(INotificationManager notificationManager, ILogger<AzureAdPowerShellUtil> logger)
    {
        _notificationManager = notificationManager ?? throw new ArgumentNullException(nameof(notificationManager));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Processes the PowerShell function result and returns the appropriate event result.
    /// </summary>
    /// <param name="result">The completed PowerShell function execution</param>
    /// <returns>PowerShell event result containing the processed output</returns>
    /// <exception cref="ArgumentNullException">Thrown when result is null</exception>
    /// <exception cref="InvalidOperationException">Thrown when function type is not supported</exception>
    /// <exception cref="AzureAdException">Thrown when PowerShell function execution fails</exception>
    public PowerShellEventResult GetPowerShellResult(StopPowerShellFunction result)
    {
        ThrowIf.Argument.IsNull(result, nameof(result));

        _logger.LogDebug("Processing PowerShell result");

        // The event repeats the run's Id and ConfigurationId, and Output is filled in by the
        // switch below.
        var responseEvent = new PowerShellEventResult
        {
            EventId = result.Id,
            ConfigurationId = result.ConfigurationId
        };

        // Any function other than the two handled throws before an event is returned, so a new
        // function value needs its own arm here; exceptions from the handlers also propagate
        // unchanged.
        responseEvent.Output = result.Context.Function switch
        {
            AzureAdPowerShellFunction.CreateMultipleTenant => HandleApplicationCreation(result),
            AzureAdPowerShellFunction.CreateSingleTenant => HandleDelegateApplicationCreation(result),
            _ => throw new InvalidOperationException($"Unsupported PowerShell function: {result.Context.Function}")
        };

        return responseEvent;
    }

    /// <summary>
    /// Handles the result of application creation PowerShell function for multi-tenant applications.
    /// </summary>
    /// <param name="result">The PowerShell execution result</param>
    /// <returns>Action result containing the application credentials</returns>
    /// <exception cref="AzureAdException">Thrown when PowerShell validation fails</exception>
    private ActionResult<PowerShellReturnOutput> HandleApplicationCreation(StopPowerShellFunction result)
    {
        _logger.LogDebug("Processing application creation result");

        // Each read is null-conditional, so a missing Output, Value or Status gives null instead
        // of throwing; these values feed the log line and the error text.
        var returnValue = result.Output?.Value?.Value;
        var success = result.Output?.Success;
        var errorMessage = result.Output?.Status?.Message;

        _logger.LogInformation("PowerShell execution result - Success: {Success}, Error: {Error}, HasValue: {HasValue}",
            success, errorMessage, returnValue != null);

        // For example, "abc123[EOL]C:\certs\app.pfx" splits into "abc123" and "C:\certs\app.pfx",
        // and RemoveEmptyEntries drops the trailing empty piece of "id[EOL]path[EOL]", which still
        // gives two parts.
        var results = returnValue?.Split(["[EOL]"],
            StringSplitOptions.RemoveEmptyEntries);

        // A null return value, or any count of parts other than two, fails here before the success
        // flag is checked.
        if (results == null || results.Length != 2)
        {
            throw new AzureAdException(
                $"[MSG40663] - PowerShell function execution failed. Success: {success}, Error: {errorMessage}");
        }

        // Extract credentials from PowerShell output
        var clientId = results[0];

        // Validate command success
        if (result.Output != null)
        {
            // Even with two parts, the run is rejected if Success is false, a status message is
            // present, or the client id is blank, as in " [EOL]path".
            if (!result.Output.Success ||
                !string.IsNullOrWhiteSpace(result.Output.Status.Message) ||
                string.IsNullOrWhiteSpace(clientId)
               )
            {
                // If the raw return value parses as an AzureAdApplicationStatus, the exception
                // carries that status and the script's message; otherwise the generic MSG40663
                // text is thrown.
                if (Enum.TryParse(result.Output.Value?.Value,
                        out AzureAdException.AzureAdApplicationStatus errorStatus))
                {
                    throw new AzureAdException(result.Output.Status.Message)
                    {
                        Status = errorStatus
                    };
                }

                throw new AzureAdException(
                    $"[MSG40663] - PowerShell function execution failed. Success: {success}, Error: {errorMessage}");
            }
        }

        // Create credentials object with extracted values, trimming certificate values at EOF
        var azureAdCredentials = new AzureAppResult
        {
            ClientId = clientId,
            CertificatePath = results[1].Trim(),
            CertificatePassword = GetParameteredOutput<string>(result, "CertValue")
        };

        // The certificate password comes from Context.Parameters under "CertValue", and a missing
        // or unreadable value throws PowerShellException before this notification is sent; the
        // notification itself only follows a run that passed validation.
        CreateNotification("AzureAD_Application_Completed", "AZUREAD_COMPLETED_DESCRIPTION", NotificationType.System,
            result.CustomerId, result.UserId, result.ConfigurationId, result.ProjectId, NotificationLevel.Info);

        // The credentials are returned as a JSON string made with JsonSerializer's default
        // options, so its property names match the AzureAppResult members.
        return new ActionResult<PowerShellReturnOutput>
        {
            Status = new Status(true),
            Value = new PowerShellReturnOutput
            {
                Value = JsonSerializer.Serialize(azureAdCredentials)
            }
        };
    }

    /// <summary>
    /// Handles the result of application creation PowerShell function for single-tenant (delegated) applications.
    /// </summary>
    /// <param name="result">The PowerShell execution result</param>
    /// <returns>Action result containing the application credentials</returns>
    /// <exception cref="AzureAdException">Thrown when PowerShell validation fails</exception>
    private ActionResult<PowerShellReturnOutput> HandleDelegateApplicationCreation(StopPowerShellFunction result)
    {
        _logger.LogDebug("Processing application creation result");

        var returnValue = result.Output?.Value?.Value;
        var success = result.Output?.Success;
        var errorMessage = result.Output?.Status?.Message;

        _logger.LogInformation("PowerShell execution result - Success: {Success}, Error: {Error}, HasValue: {HasValue}",
            success, errorMessage, returnValue != null);

        string? output;
        string? clientId;
        string? clientSecret;
        try
        {
            // Splitting on both markers and taking the last non-empty piece keeps what follows the
            // final marker; for example, "log[SCRIPT STARTED]data[SCRIPT COMPLETED]" gives "data",
            // and text with no markers is used whole.
            output = returnValue != null
                ? returnValue.Split(["[SCRIPT STARTED]", "[SCRIPT COMPLETED]"], StringSplitOptions.RemoveEmptyEntries)
                             .LastOrDefault()
                : null;

            // LastOrDefault gives null only when every piece is empty, for example a return value
            // made only of markers.
            if (output == null)
            {
                throw new InvalidOperationException("There are no return values from the PowerShell invoke script");
            }

            (clientId, clientSecret) = PowerShellScriptHelper.ExtractClientIdSecret(output);

        }
        catch (Exception e)
        {
            // Any failure while finding or parsing the output, including one from the extraction
            // helper, is wrapped as AzureAdException with the original as the inner exception.
            throw new AzureAdException(
                $"[MSG40663] - PowerShell function execution failed. Success: {success}, Error: {errorMessage}", e);
        }

        // Validate command success
        if (result.Output != null)
        {
            // These are the same checks as in the multi-tenant handler, except that this one tests
            // the extracted output text rather than the client id.
            if (!result.Output.Success ||
                !string.IsNullOrWhiteSpace(result.Output.Status.Message) ||
                string.IsNullOrWhiteSpace(output)
               )
            {
                if (Enum.TryParse(result.Output.Value?.Value,
                        out AzureAdException.AzureAdApplicationStatus errorStatus))
                {
                    throw new AzureAdException(result.Output.Status.Message)
                    {
                        Status = errorStatus
                    };
                }

                throw new AzureAdException(
                    $"[MSG40663] - PowerShell function execution failed. Success: {success}, Error: {errorMessage}");
            }
        }

        // Create credentials object with extracted values
        var azureAdCredentials = new AzureAppResultDelegated
        {
            ClientId = clientId,
            ClientSecret = clientSecret
        };

        // As in the multi-tenant handler, the notification is sent only after validation has
        // passed.
        CreateNotification("AzureAD_Application_Completed", "AZUREAD_COMPLETED_DESCRIPTION", NotificationType.System,
            result.CustomerId, result.UserId, result.ConfigurationId, result.ProjectId, NotificationLevel.Info);

        return new ActionResult<PowerShellReturnOutput>
        {
            Status = new Status(true),
            Value = new PowerShellReturnOutput
            {
                Value = JsonSerializer.Serialize(azureAdCredentials)
            }
        };
    }

    /// <summary>
    /// Gets a parameter value from the PowerShell context parameters.
    /// </summary>
    /// <typeparam name="T">The type of parameter to retrieve</typeparam>
    /// <param name="result">The PowerShell execution result</param>
    /// <param name="key">The parameter key to retrieve</param>
    /// <returns>The parameter value of type T</returns>
    private T GetParameteredOutput<T>(StopPowerShellFunction result, string key, bool useContextParameters = false)
    {
        // useContextParameters defaults to false, so the one call in this class reads
        // Context.Parameters, while true switches to the run's ContextParameters.
        var parameters = useContextParameters ? result.ContextParameters : result.Context.Parameters;

        // A missing key throws rather than returning a default value.
        if (!parameters.TryGetValue(key, out var value))
        {
            throw new PowerShellException($"Parameter '{key}' not found in PowerShell context");
        }

        // Only values held as JsonElement are accepted; a value already stored as T, such as a
        // plain string, falls through to the unsupported-type error.
        if (value is JsonElement element)
        {
            var deserializedValue = JsonSerializer.Deserialize<T>(element);
            // A JSON null deserializes to null for a reference type T and is rejected here; for a
            // value type T this check never fires.
            if (deserializedValue == null)
            {
                throw new PowerShellException(
                    $"Failed to deserialize parameter '{key}' to type {typeof(T).Name}");
            }

            return deserializedValue;
        }

        throw new PowerShellException($"Parameter '{key}' is not defined in parameters as a supported type: {value.GetType().Name}");
    }

    private void CreateNotification(
        string title, string description, NotificationType type,
        Guid customerId, Guid userId, Guid? configurationId, Guid? projectId, NotificationLevel level)
    {
        var notificationTitle = NotificationMessage.Create(title);
        var notificationDescription = NotificationMessage.Create(description);

        // Empty GUIDs become null, so a run whose configuration or project id is Guid.Empty is
        // published without that link; for example, projectId Guid.Empty becomes null, and a null
        // id stays null.
        _notificationManager.CreateBuilder(customerId, userId,
                configurationId.GetValueOrDefault() == Guid.Empty ? null : configurationId,
                projectId.GetValueOrDefault() == Guid.Empty ? null : projectId)
            .Create(notificationTitle, notificationDescription, level: level, type: type)
            .Publish();
    }
}
