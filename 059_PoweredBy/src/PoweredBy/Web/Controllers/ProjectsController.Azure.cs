/*
 * Handles the project controller's schedule summaries, configuration uploads and the Microsoft
 * Graph sign-in steps that come before creating an Azure AD application. The device flow runs in
 * order: GetUserCodeAndDeviceToken asks the Azure authority for a user code and device code and,
 * for configurations, caches the raw response in a shared sub-cache. A
 * GenerateGraphTokenFromDeviceFlow endpoint then polls the token endpoint with a device code and
 * stores the token response for the configuration or the connection. CreateAzureAdApplication and
 * CreateAzureAdDelegatedApplication check that a Graph token can read the tenant's domains and
 * that the target domain is verified there before starting a creation script. Several helpers read
 * the current configuration id from the configuration provider and reload that configuration from
 * the repository, so they depend on that id being set for the request. Most public endpoints catch
 * failures, log them and return error results instead of throwing.
 */
using AutoMapper;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OAuth.Microsoft;
using mireza.Migration.Core.OAuth.MicrosoftGraph;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using PoweredBy.Common.Notification;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Models.Scheduling;
using PoweredBy.Domain.Utils;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.Common;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Models.Projects;
using PoweredBy.Web.Utils;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using NLog;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Provides methods for processing requests associated with projects.
    /// </summary>
    public partial class ProjectsController : BaseApiController
    {
        /// <summary>
        /// Converts schedule database entry to projects schedule info
        /// </summary>
        /// <param name="scheduleEntry">entry from database</param>
        /// <returns>project schedule model that contains important info ready to be sent to user</returns>
        private ScheduleInfo GetScheduleInfo(MigrationSchedulingEntry scheduleEntry)
        {
            // Stays empty when there is no entry, when the schedule type matches no case, or when
            // the repeat type has no label (such as Once), so the caller then gets a blank
            // description.
            string scheduleInfo = string.Empty;
            DateTime? scheduledOn = null;

            // A null entry means the configuration has no schedule, and the method returns
            // IsScheduled false with empty info and no date.
            if (scheduleEntry != null)
            {
                switch (scheduleEntry.ScheduleType)
                {
                    case ScheduleType.ScheduleByDateTime:
                        {
                            // The entry's Data column holds JSON whose shape depends on
                            // ScheduleType, so each case deserializes its own model type.
                            ScheduleByDateTimeModel scheduleByDateTime = JsonConvert.DeserializeObject<ScheduleByDateTimeModel>(scheduleEntry.Data);

                            scheduledOn = scheduleByDateTime.ScheduleOn;

                            // A repeating schedule whose stored start time already lies in the
                            // past is moved to the next occurrence from
                            // GetNextMigrationScheduleDateTime, so the user sees an upcoming time.
                            // A one-off schedule keeps its original time even after it has passed.
                            if (scheduleByDateTime.RepeatType != ScheduleRepeatType.Once &&
                                scheduledOn < DateTime.UtcNow)
                            {
                                scheduledOn = ScheduleMigrationUtil.GetNextMigrationScheduleDateTime(scheduleByDateTime.ScheduleOn, scheduleByDateTime.RepeatType);
                            }

                            // Only the four repeating types get a localized label; Once and any
                            // other value leave scheduleInfo empty while ScheduleOn is still
                            // returned.
                            switch (scheduleByDateTime.RepeatType)
                            {
                                case ScheduleRepeatType.Daily:
                                    scheduleInfo = Dependencies.LocalizationProvider.Get(LocalizationResources.Informational.DailyRepetition);
                                    break;

                                case ScheduleRepeatType.Hourly:
                                    scheduleInfo = Dependencies.LocalizationProvider.Get(LocalizationResources.Informational.HourlyRepetition);
                                    break;

                                case ScheduleRepeatType.Monthly:
                                    scheduleInfo = Dependencies.LocalizationProvider.Get(LocalizationResources.Informational.MonthlyRepetition);
                                    break;

                                case ScheduleRepeatType.Weekly:
                                    scheduleInfo = Dependencies.LocalizationProvider.Get(LocalizationResources.Informational.WeeklyRepetition);
                                    break;
                            }

                            break;
                        }

                    // Here the schedule waits on another configuration, and the display text names
                    // that configuration.
                    case ScheduleType.ScheduleByConfigurationComplete:
                        {
                            ScheduleByConfigurationCompleteModel scheduleByConfigurationComplete = JsonConvert.DeserializeObject<ScheduleByConfigurationCompleteModel>(scheduleEntry.Data);

                            // The dependency is looked up by id so the label shows its current
                            // name from the repository.
                            ConfigurationEntry dependencyConfiguration = dataAccessDependencies.ConfigurationRepository.GetById(scheduleByConfigurationComplete.CompletedConfigurationId);

                            if (dependencyConfiguration != null)
                            {
                                scheduleInfo = string.Format(Dependencies.LocalizationProvider.Get(LocalizationResources.Informational.AfterCompleteOf),
                                    dependencyConfiguration.Name);
                            }
                            else
                            {
                                // When the configuration this schedule depends on no longer
                                // exists, the schedule is deleted from storage here, so reading
                                // schedule info can change stored data.
                                logger.Warn("Removing schedule for configuration '{0}' because dependency configuration '{1}' was not found", scheduleEntry.ConfigurationId, scheduleByConfigurationComplete.CompletedConfigurationId);
                                DeleteScheduling(scheduleEntry.ConfigurationId, scheduleByConfigurationComplete.CompletedConfigurationId);
                                // Setting the local entry to null makes the returned ScheduleInfo
                                // report IsScheduled false even though a type was matched.
                                scheduleEntry = null;
                            }

                            break;
                        }

                    // Same pattern as the completion case, except that the Percent value from the
                    // model is passed as the second format argument of the label.
                    case ScheduleType.ScheduleByConfigurationCompletePercent:

                        ScheduleByConfigurationCompletePercentModel scheduleByConfigurationCompletePercent = JsonConvert.DeserializeObject<ScheduleByConfigurationCompletePercentModel>(scheduleEntry.Data);

                        ConfigurationEntry percentDependencyConfiguration = dataAccessDependencies.ConfigurationRepository.GetById(scheduleByConfigurationCompletePercent.CompletedConfigurationId);

                        if (percentDependencyConfiguration != null)
                        {
                            scheduleInfo = string.Format(Dependencies.LocalizationProvider.Get(LocalizationResources.Informational.AtPercentageOf),
                                percentDependencyConfiguration.Name,
                                scheduleByConfigurationCompletePercent.Percent);
                        }
                        else
                        {
                            logger.Warn("Removing schedule for configuration '{0}' because dependency configuration '{1}' was not found", scheduleEntry.ConfigurationId, scheduleByConfigurationCompletePercent.CompletedConfigurationId);
                            DeleteScheduling(scheduleEntry.ConfigurationId, scheduleByConfigurationCompletePercent.CompletedConfigurationId);
                            scheduleEntry = null;
                        }

                        break;
                }
            }

            // IsScheduled reflects only whether an entry survived the checks above, not whether a
            // label or a date was produced.
            return new ScheduleInfo { IsScheduled = scheduleEntry != null, Info = scheduleInfo, ScheduleOn = scheduledOn };
        }

        /// <summary>
        /// Creates the notification.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        protected INotification CreateNotification(NotificationMessage title, NotificationMessage message)
        {
            // Builds an info-level notification with no meta type for the user known to the user
            // info provider; callers may pass the same message object as both title and body.
            return Dependencies.NotificationManager.CreateBuilder(Dependencies.UserInfoProvider)
                                 .Create(title: title,
                                         message: message,
                                         metaType: MetaType.None,
                                         level: NotificationLevel.Info,
                                         type: NotificationType.Info);
        }

        /// <summary>
        /// Creates the configuration from upload.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="projectId"></param>
        private NotificationActionResult<UploadConfigurationResultModel> UploadConfiguration2(UploadConfigurationModel model, Guid projectId, out INotification notification, bool workflowStep)
        {
            // The out parameter must be assigned on every path, including the exception path,
            // where it stays null.
            notification = null;

            try
            {
                // The helper creates the configuration from the uploaded model; when it fails it
                // supplies the notification that becomes the error response.
                ConfigurationCreatorHelper helper = new ConfigurationCreatorHelper(Dependencies, dataAccessDependencies, configDependencies, ConnectionFactory, model, projectId);

                if (!helper.CreateConfigurationFromUpload(out notification, out UploadConfigurationResultModel result, workflowStep))
                {
                    return CreateErrorResponse<UploadConfigurationResultModel>(notification);
                }

                // A failed extract start inside this command is only logged and audited; it does
                // not turn the response built below into an error.
                serviceCaller.SendCommand(() =>
                {
                    // With no file token there is nothing to extract, but the workflow step below
                    // still runs.
                    if (string.IsNullOrEmpty(result.FileToken))
                    {
                        logger.Info($"FileToken is empty. Migration cannot be started.");
                    }
                    else
                    {
                        var extractHandler = new ConfigurationExtractProvider(_dependencies.AuditManager, serviceCaller);

                        // The machine name of the connected server marked primary is passed to
                        // StartNew, or null when no server is marked primary.
                        ActiveSecondaryServiceData trigger = migrationServiceClient.GetConnectedServers().GetAwaiter().GetResult().FirstOrDefault(server => server.IsPrimary);

                        if (!extractHandler.StartNew(projectId.ToString(), result.FileToken, result.FileName, trigger?.MachineName))
                        {
                            logger.Error(new Exception("Center extract provider has failed with: " + extractHandler.LastError?.Exception?.Message, extractHandler.LastError?.Exception), $"Import wizard center extract provider has failed for {result.FileName}");
                            _dependencies.AuditManager.AuditAction(AuditMessage.Create("System_Import_Wizard_Extract_Provider_Failed", result.FileName, extractHandler.LastError?.Exception?.Message), nameof(ProjectsController), "UploadConfiguration");
                        }
                    }

                    // The workflow is built for the configuration the provider currently holds,
                    // with a notification factory for extract completion, and UploadFullfilled is
                    // called whether or not extraction was started.
                    ExecutionWorkflow workflow = new ExecutionWorkflow(_dependencies,
                                                                       dataAccessDependencies,
                                                                       _dependencies.ConfigurationProvider.Configuration.Id,
                                                                       _dependencies.NotificationManager.CreateBuilder(_dependencies.UserInfoProvider),
                                                                       PoweredBy.Domain.Helpers.ConfigurationNotificationFactory.CreateExtractCompleteWorkflowNotification);

                    workflow.UploadFullfilled();
                });

                return CreateSuccessResponse(result);
            }
            catch (Exception e)
            {
                // Unexpected errors return the generic server error keys, not the exception text.
                logger.Error(e);
                return CreateErrorResponse<UploadConfigurationResultModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Sends an email containing the current project schedules.
        /// </summary>
        /// <param name="projectId">The project identifier.</param>
        [HttpPost]
        [AuditAction("Audit_Send_Project_Summary_Email_Action")]
        [AuthorizeAction(AccessLevel.ViewReports)]
        public async Task<NotificationActionResult> ProjectScheduleSummarySendEmail([FromBody, ConfigBinding(ColumnRole.Key)] Guid projectId)
        {
            // The helper sends the summary and returns the recipient, which is formatted into the
            // success message; exceptions are not caught in this method.
            string recipient = await EmailReportsHelper.SendProjectScheduleSummaryEmail(projectId, _dependencies);
            var sentMessage = NotificationMessage.Create(_dependencies.LocalizationProvider.GetFormat(LocalizationResources.Notification.ProjectReport_SendEmailSuccess, recipient));
            // The same message serves as both the title and the body of the notification.
            return CreateSuccessResponse(CreateNotification(sentMessage, sentMessage));
        }

        /// <summary>
        /// Notifies the browser that a configuration has changed.
        /// </summary>
        /// <param name="configurationId">The configuration identifier.</param>
        private void NotifyConfigurationChanged(Guid configurationId)
        {
            // The browser event carries only the configuration id, as a string.
            ProjectConfigurationChangedInfo notification = new ProjectConfigurationChangedInfo
            {
                ConfigurationId = configurationId.ToString()
            };

            webEventsToBrowser.OnProjectConfigurationChanged(notification);
        }

        /// <summary>
        /// Send a request to create a Azure AD Application
        /// </summary>
        /// <param name="model">The script arguments</param>
        [HttpPost]
        [AuthorizeAction(AccessLevel.None)]
        [AuditAction("Audit_Create_Azure_AD_Application_Action")]
        public ActionResult<PowerShellReturnOutput> CreateAzureAdApplication([FromBody, ConfigBinding(ColumnRole.None)] CreateAzureApplicationScriptModel model, bool isForConnection)
        {
            ActionResult<PowerShellReturnOutput> response;

            try
            {
                // This check runs first, so a 32-bit host fails before any token validation or
                // script start; the exception reaches the general catch and its message is
                // returned with the server error title.
                if (!Environment.Is64BitProcess)
                {
                    throw new Exception("The Azure AD Application creation is only supported on 64-bit");
                }

                // In this endpoint the Graph token comes from the client, whereas the delegated
                // variant obtains its own token.
                if (String.IsNullOrEmpty(model.GraphToken))
                {
                    throw new ArgumentNullException("Please allow guided configuration an opportunity to acquire an access token to the Microsoft Graph 'Get-Tenant' endpoint.");
                }

                string azureDomain = string.Empty;
                // For a platform connection the domain comes from the request model; otherwise it
                // is the current configuration's Exchange domain, with the import or export side
                // chosen by IsImport.
                if (isForConnection)
                {
                    azureDomain = model.Domain;
                }
                else
                {
                    azureDomain = GetExchangeWsDomainName(model.IsImport);
                }

                // Throws when the token cannot read the tenant's domains or when the domain is not
                // verified in the tenant, so no script starts for a mismatched tenant.
                ValidateTenantDomain(model.GraphToken, azureDomain, model.AzureEnvironment);

                string responseValue = string.Empty;
                // Connection and configuration scenarios start different scripts; each returns a
                // string that is wrapped as the response value.
                if (isForConnection)
                {
                    responseValue = StartCreateAzureApplicationScriptForPlatform(model);
                }
                else
                {
                    responseValue = StartCreateAzureApplicationScriptForConfiguration(model);
                }

                PowerShellReturnOutput result = new PowerShellReturnOutput { Value = responseValue };

                response = CreateSuccessResponse(result);
            }
            catch (ServiceCommunicationException eex)
            {
                // Service communication failures return a fixed status label and are not logged or
                // audited here.
                response = CreateFailedPowerShellResult(eex, "Service Communication");
            }
            catch (Exception e)
            {
                // A service communication error wrapped as the inner exception is handled the same
                // way as a direct one.
                if (e?.InnerException is ServiceCommunicationException)
                {
                    response = CreateFailedPowerShellResult(e?.InnerException, "Service Communication");
                    return response;
                }

                logger.Error(e, "Failed to save information of Azure AD Application or upload ScriptDataFile");
                Dependencies.AuditManager.AuditError("Create new Azure AD Application or Upload ScriptDataFile failed with error:  ", e);

                // For an AzureAdApplicationException the name of its status becomes the status
                // label; any other exception returns its message with the generic server error
                // title.
                if (e is AzureAdApplicationException aadAppException)
                {
                    response = CreateFailedPowerShellResult(aadAppException, aadAppException.Status.ToString());
                }
                else
                {
                    response = CreateErrorResponse<PowerShellReturnOutput>(ServerErrorTitleKey, e.Message);
                }
            }

            return response;
        }

        /// <summary>
        /// Send a request to create a Azure AD Application for a delegated scenario
        /// </summary>
        /// <param name="model">The script arguments</param>
        [HttpPost]
        [AuthorizeAction(AccessLevel.None)]
        [AuditAction("Audit_Create_Azure_AD_Application_Delegated_Action")]
        public ActionResult<DelegatedADPowerShellReturnOutput> CreateAzureAdDelegatedApplication([FromBody, ConfigBinding(ColumnRole.None)] CreateAzureApplicationScriptModel model)
        {
            ActionResult<DelegatedADPowerShellReturnOutput> response;

            try
            {
                // Unlike the non-delegated endpoint, this throws AzureAdApplicationException with
                // an error status, so the catch returns it through the delegated result instead of
                // the generic server error.
                if (!Environment.Is64BitProcess)
                {
                    throw new AzureAdApplicationException("The Azure AD Application creation is only supported on 64-bit")
                    {
                        Status = AzureAdApplicationException.AzureAdApplicationStatus.AzureAdApplicationError
                    };
                }

                string accessToken;
                string azureDomain;

                // A positive connection id selects a stored platform connection, which supplies
                // both domain and token; zero or a negative id uses the current configuration's
                // Exchange domain and its cached delegated token.
                if (model.PlatformConnectionId > 0)
                {
                    accessToken = GetDelegatedTokenForConnection(model.PlatformConnectionId, out azureDomain);
                }
                else
                {
                    azureDomain = GetExchangeWsDomainName(model.IsImport);
                    accessToken = GetDelegatedGraphToken(model.IsImport);
                }

                // An empty token for a connection returns the localized admin-not-granted
                // validation key with a final argument of true; for a configuration it is thrown
                // and handled in the catch below.
                if (String.IsNullOrEmpty(accessToken))
                {
                    if (model.PlatformConnectionId > 0)
                    {
                        response = CreateFailedDelegatedResult(null, LocalizationResources.Validation.MicrosoftEntra_DelegatedAdminNotGranted, true);
                        return response;
                    }

                    throw new AzureAdApplicationException("The Azure AD Application creation is only supported on 64-bit")
                    {
                        Status = AzureAdApplicationException.AzureAdApplicationStatus.AzureAdApplicationError
                    };
                }

                // TryValidateTenant turns any validation exception into false, so the detailed
                // reason is logged inside ValidateTenantDomain and replaced here by the consent
                // message.
                if (!TryValidateTenant(accessToken, azureDomain, model.AzureEnvironment))
                {
                    if (model.PlatformConnectionId > 0)
                    {
                        response = CreateFailedDelegatedResult(null, "You need to grant admin consent to the app registration requested authorization scopes.", true);
                        return response;
                    }

                    throw new AzureAdApplicationException("You need to grant admin consent to the app registration requested authorization scopes.")
                    {
                        Status = AzureAdApplicationException.AzureAdApplicationStatus.AzureAdApplicationError
                    };
                }

                // The script receives the token obtained here, not one sent by the client.
                string responseValue = StartCreateAzureApplicationDelegatedScript(model, accessToken);

                DelegatedADPowerShellReturnOutput result = new DelegatedADPowerShellReturnOutput { Value = responseValue };

                response = CreateSuccessResponse(result);
            }
            catch (ServiceCommunicationException eex)
            {
                // Passes false as the last argument, unlike the early connection returns above,
                // which pass true.
                response = CreateFailedDelegatedResult(eex, "Service Communication", false);
            }
            catch (Exception e)
            {

                if (e?.InnerException is ServiceCommunicationException)
                {
                    response = CreateFailedDelegatedResult(e?.InnerException, "Service Communication", false);
                    return response;
                }

                // Application exceptions, including the ones thrown above, are returned directly
                // without logging or auditing; only other exceptions reach the logging below.
                if (e is AzureAdApplicationException aadAppException)
                {
                    response = CreateFailedDelegatedResult(aadAppException, aadAppException.Status.ToString(), false);
                    return response;
                }

                logger.Error(e, "Failed to save information of Azure AD Application or upload ScriptDataFile");

                Dependencies.AuditManager.AuditError("Create new Azure AD Application or Upload ScriptDataFile failed with error:  ", e);

                response = CreateErrorResponse<DelegatedADPowerShellReturnOutput>(ServerErrorTitleKey, e.Message);
            }

            return response;
        }

        /// <summary>
        /// Get user code for start device flow for microsoft graph token
        /// </summary>
        [HttpGet]
        [Route("api/projects/GetUserCodeAndDeviceToken/{azureEnvironment}/{isForConnection}")]
        [AuthorizeAction(AccessLevel.None)]
        public ActionResult<DeviceFlowResponse> GetUserCodeAndDeviceToken(int azureEnvironment, bool isForConnection)
        {
            try
            {
                // Requests device and user codes from the authority of the chosen environment; for
                // configurations the raw response is also cached.
                DeviceFlowResponse response = RequestDeviceFlowCode(azureEnvironment, isForConnection);

                return CreateSuccessResponse(response);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to get device with Code Response.");

                return CreateErrorResponse<DeviceFlowResponse>(ServerErrorTitleKey, e.Message);
            }
        }

        /// <summary>
        /// Generate Graph Token Using Device flow
        /// </summary>
        /// <param name="isImport">import | export</param>
        /// <param name="azureEnvironment">azure Environment</param>
        [HttpGet]
        [Route("api/projects/GenerateGraphTokenFromDeviceFlow/{isImport}/{azureEnvironment}")]
        [AuthorizeAction(AccessLevel.None)]
        public ActionResult<string> GenerateGraphTokenFromDeviceFlow(bool isImport, int azureEnvironment)
        {
            try
            {
                // The device code is not sent by the client here; it is read for the current
                // configuration through GetDeviceCodeForCurrentConfiguration.
                string deviceCode = GetDeviceCodeForCurrentConfiguration();

                // Passing false and connection id zero selects the configuration path, so the
                // token response is stored in a configuration sub-cache.
                string tokenValue = RequestGraphTokenFromDeviceCode(isImport, azureEnvironment, deviceCode, false, 0);

                return CreateSuccessResponse(tokenValue);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to get device with Code Response.");

                // On failure the exception message is returned as the value with a failed status,
                // rather than as a notification.
                return new ActionResult<string>
                {
                    Value = e.Message,
                    Status = new Status(false, null)
                };
            }
        }

        /// <summary>
        /// Generate Graph Token Using Device flow for connections
        /// </summary>
        /// <param name="isImport">import | export</param>
        /// <param name="azureEnvironment">azure Environment</param>
        /// <param name="deviceCode">Device code</param>
        /// <param name="connectionId">Connection id</param>
        [HttpGet]
        [Route("api/projects/GenerateGraphTokenFromDeviceFlowForConnections/{isImport}/{azureEnvironment}")]
        [AuthorizeAction(AccessLevel.None)]
        public ActionResult<string> GenerateGraphTokenFromDeviceFlowForConnections(bool isImport, int azureEnvironment, string deviceCode, int connectionId)
        {
            try
            {
                // Here the client supplies the device code, and the token response is saved
                // against the given connection id.
                string tokenValue = RequestGraphTokenFromDeviceCode(isImport, azureEnvironment, deviceCode, true, connectionId);

                return CreateSuccessResponse(tokenValue);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to get device with Code Response.");

                return new ActionResult<string>
                {
                    Value = e.Message,
                    Status = new Status(false, null)
                };
            }
        }

        /// <summary>
        /// Is old UI enabled.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.None)]
        public ActionResult<bool> IsOldUIEnabled()
        {
            try
            {
                // On any error the endpoint reports true as the value, together with a failed
                // status.
                var result = HtmlExtensions.OldUIEnabled(null);
                return CreateSuccessResponse(result);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to Old UI Enabled.");
                return new ActionResult<bool>
                {
                    Value = true,
                    Status = new Status(false, null)
                };
            }
        }

        /// <summary>
        /// Checks whether the given Microsoft Graph token is valid for the tenant of the given domain
        /// </summary>
        /// <returns>True if the tenant domain was validated, false otherwise.</returns>
        private bool TryValidateTenant(string graphToken, string domain, int azureEnvironment)
        {
            // Null arguments throw before the try block, so they are not converted into a false
            // result.
            ThrowIf.Argument.IsNull(graphToken, nameof(graphToken));
            ThrowIf.Argument.IsNull(domain, nameof(domain));

            try
            {
                ValidateTenantDomain(graphToken, domain, azureEnvironment);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Obtain graph token from authentication cache or refresh graph token if needed
        /// </summary>
        /// <param name="cache">Cache object that contains access token and refresh token for microsoft graph api</param>
        /// <param name="domain">Exchange domain to check for if valid</param>
        /// <param name="azureEnvironment">Azure environment of Microsoft Graph API to check with.</param>
        /// <returns>Valid AAD graph token for microsoft graph api that can be used for Connecting to Microsoft Graph API</returns>
        private string GetGraphAccessTokenWithRefresh(MicrosoftGraphOAuthCache cache, string domain, int azureEnvironment)
        {
            // The cached access token is tried first; only an expired-token error triggers a
            // refresh, and every other validation failure is rethrown.
            ThrowIf.Argument.IsNull(cache, nameof(cache));
            ThrowIf.Argument.IsNull(domain, nameof(domain));

            try
            {
                ValidateTenantDomain(cache.AccessToken, domain, azureEnvironment);

                return cache.AccessToken;
            }
            catch (Exception e)
            {
                // Detection relies on this exact message text; any other wording of the same error
                // is rethrown instead of leading to a refresh.
                if (e.Message.Contains("Access token has expired or is not yet valid."))
                {
                    // RefreshGraphToken also stores the refreshed response in the background; only
                    // its access token is returned.
                    DeviceFlowTokenResponse refreshToken = RefreshGraphToken(cache, domain, azureEnvironment);
                    return refreshToken.AccessToken;
                }

                throw;
            }
        }

        /// <summary>
        /// Reads the device code for the configuration currently selected in the configuration
        /// provider.
        /// </summary>
        private string GetDeviceCodeForCurrentConfiguration()
        {
            string configurationId = _dependencies.ConfigurationProvider.CurrentConfigurationId.ToString();

            // The configuration id is written into ApplicationName on the shared configuration
            // object before the helper receives that object, so the helper sees the current id.
            _dependencies.ConfigurationProvider.Configuration.ApplicationName = configurationId;
            string deviceCode = MicrosoftGraphDeviceFlowOAuthHelper.GetDeviceCode(_dependencies.ConfigurationProvider.Configuration);

            return deviceCode;
        }

        /// <summary>
        /// Get delegated Microsoft Graph access token for the current configuration
        /// </summary>
        /// <param name="isImport">is import</param>
        /// <returns>The obtained Azure token, null otherwise.</returns>
        private string GetDelegatedGraphToken(bool isImport)
        {
            // The stored configuration is reloaded so the scope and environment come from its
            // saved JSON.
            string configurationId = _dependencies.ConfigurationProvider.CurrentConfigurationId.ToString();
            ConfigurationEntry configurationEntity = dataAccessDependencies.ConfigurationRepository.GetById(new Guid(configurationId));
            var jsonConfiguration = ConfigurationUtils.DeserializeConfiguration(configurationEntity.Configuration, configurationId, true);

            // The token key is built from scope, client, tenant and environment; the tenant is the
            // Exchange domain of the chosen side, and import uses AzureEnvironment while export
            // uses AzureEnvironmentExport.
            var authParameters = new ObtainGraphAccessTokenParametersDelegated()
            {
                Scope = mireza.Migration.SharePoint.Common.Authentication.MicrosoftAuthenticationManager.MicrosoftGraphScope(jsonConfiguration.AzureEnvironment),
                ClientId = "48837a79-ff85-4ac9-9afa-37c2f707331f",
                ClientSecret = string.Empty,
                Tenant = GetExchangeWsDomainName(isImport),
                Environment = isImport == true ? jsonConfiguration.AzureEnvironment : jsonConfiguration.AzureEnvironmentExport
            };

            // ApplicationName is set to the configuration id before the lookup, as in
            // GetDeviceCodeForCurrentConfiguration.
            _dependencies.ConfigurationProvider.Configuration.ApplicationName = configurationId;
            // Import looks the token up as an Office 365 tenant and export as Exchange Online;
            // when GetToken returns null, the null-conditional access yields null.
            string result = GraphTokenProvider.GetToken(jsonConfiguration, isImport == true ? PlatformType.Office365Tenant : PlatformType.ExchangeOnline, authParameters.BuildKey())?.AccessToken;

            return result;
        }

        /// <summary>
        /// Get delegated access token for a connection
        /// </summary>
        /// <param name="connectionId">connection identifier</param>
        /// <param name="azureDomain">azure domain</param>
        private string GetDelegatedTokenForConnection(int connectionId, out string azureDomain)
        {
            // The domain is set from the connection before the token lookup, so the out value is
            // filled even when no token is found.
            PlatformConnectionEntry connectionObject = _dependencies.PlatformConnectionRepository.GetById(connectionId);
            azureDomain = connectionObject.Domain;
            var instanceId = InstanceHelper.GetInstanceId();
            // The stored settings are passed through DeStr with the instance id before being
            // parsed as JSON.
            var connectionDetails = JsonConvert.DeserializeObject<ConnectionDetailsOfficeModel>(connectionObject.Settings.DeStr(instanceId));

            var authParameters = new ObtainGraphAccessTokenParametersDelegated()
            {
                Scope = mireza.Migration.SharePoint.Common.Authentication.MicrosoftAuthenticationManager.MicrosoftGraphScope(connectionDetails.AzureEnvironment),
                ClientId = "48837a79-ff85-4ac9-9afa-37c2f707331f",
                ClientSecret = string.Empty,
                Tenant = azureDomain,
                Environment = connectionDetails.AzureEnvironment
            };
            
            //Get access token from microsoft response
            string result = GraphTokenProvider.GetToken(_dependencies.ConnectionFactory.ConnectionString, connectionId, authParameters.BuildKey(), instanceId)?.AccessToken;

            // Null when GetToken finds no token for the connection and key.
            return result;
        }

        /// <summary>
        /// Get exchange domain
        /// </summary>
        /// <param name="isImport">is import</param>
        private string GetExchangeWsDomainName(bool isImport)
        {
            // Each call reloads and deserializes the current configuration from the repository.
            string configurationId = _dependencies.ConfigurationProvider.CurrentConfigurationId.ToString();
            ConfigurationEntry configurationEntity = dataAccessDependencies.ConfigurationRepository.GetById(new Guid(configurationId));
            var jsonConfiguration = ConfigurationUtils.DeserializeConfiguration(configurationEntity.Configuration, configurationId, true);

            // Import returns ExchangeWsDomainName and export returns ExchangeWsDomainNameExport.
            return isImport == true ? jsonConfiguration.ExchangeWsDomainName : jsonConfiguration.ExchangeWsDomainNameExport;
        }

        /// <summary>
        /// Get access token from azure using device flow function from microsoft graph API
        /// </summary>
        /// <param name="isImport">is import</param>
        /// <param name="azureEnvironment">azure Environment</param>
        /// <param name="deviceCodeValue">The device code value</param>
        /// <param name="isForConnections">is For Connections</param>
        /// <param name="connectionId">connection idntifier</param>
        /// <returns>The access token</returns>
        private string RequestGraphTokenFromDeviceCode(bool isImport, int azureEnvironment, string deviceCodeValue, bool isForConnections, int connectionId)
        {
            try
            {
                // An empty device code fails before any network call; the outer catch logs and
                // rethrows it.
                if (string.IsNullOrEmpty(deviceCodeValue))
                {
                    throw new Exception("User code value is null, cant find access token");
                }

                logger.Info("Generating Token");

                string responseToken = string.Empty;
                using (HttpClient client = new HttpClient())
                {
                    // Uses the token endpoint of the environment's authority with no tenant
                    // segment, while the refresh request does include the domain.
                    Uri uri = new Uri(GetAzureAuthorityUrl(azureEnvironment) + "/oauth2/v2.0/token");
                    // The device code is appended to the form body without further encoding.
                    var content = new StringContent("grant_type=urn:ietf:params:oauth:grant-type:device_code&client_id=48837a79-ff85-4ac9-9afa-37c2f707331f&device_code=" + deviceCodeValue, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
                    HttpResponseMessage response = client.PostAsync(uri, content).Result;

                    responseToken = response.Content.ReadAsStringAsync().Result;

                    // Error codes are found by substring search in the raw body before parsing,
                    // and each maps to a user-facing message; the declined case also appends the
                    // full response.
                    if (responseToken.Contains("expired_token"))
                    {
                        throw new MicrosoftDeviceFlowException(@"You may have exceeded the time limit for signing in at the Microsoft's website. Please copy the authorization code again and return to it within 15 minutes.");
                    }

                    if (responseToken.Contains("unauthorized_client"))
                    {
                        throw new MicrosoftDeviceFlowException(@"Note that this device flow authentication is only available for Azure commercial environment.");
                    }
                    if (responseToken.Contains("authorization_declined"))
                    {
                        throw new MicrosoftDeviceFlowException($"The authorization request was denied.  Please log back into {Provider.ProductTypeShortName.LowerFirstLetterToUpper()} using Firefox and try again. " + responseToken);
                    }

                    // A body without both an access token and a refresh token fails here, so any
                    // other error response from the endpoint also ends in this exception.
                    var pollResponse = JsonConvert.DeserializeObject<DeviceFlowTokenResponse>(responseToken);
                    if (string.IsNullOrEmpty(pollResponse?.AccessToken) || string.IsNullOrEmpty(pollResponse?.RefreshToken))
                    {
                        throw new MicrosoftDeviceFlowException(@"Access token or refresh token is null.");
                    }

                    // Connections save the raw response before the method returns; configurations
                    // save it in a background task.
                    if (isForConnections)
                    {
                        SaveGraphTokenForConnection(responseToken, connectionId);
                    }
                    else
                    {
                        try
                        {
                            // The save runs on a background task, so the access token is returned
                            // without waiting for the database write.
                            Task.Run(() =>
                            {
                                string configurationId = _dependencies.ConfigurationProvider.CurrentConfigurationId.ToString();
                                ConfigurationEntry configurationEntity = dataAccessDependencies.ConfigurationRepository.GetById(new Guid(configurationId));
                                var jsonConfiguration = ConfigurationUtils.DeserializeConfiguration(configurationEntity.Configuration, configurationId, true);

                                // The cache description comes from the configuration and the
                                // import or export side, the key is fixed at "0", and the value is
                                // the whole JSON response including the refresh token.
                                var authCacheName = DelegatedGraphTokenKey(jsonConfiguration, isImport);

                                mireza.Common.Models.ConfigSubCacheModel subcache = new mireza.Common.Models.ConfigSubCacheModel
                                {
                                    Key = "0",
                                    Value = responseToken,
                                    Description = authCacheName
                                };

                                //Save tokens and refresh token to database
                                SaveSharedSubCaches(subcache);
                            });
                        }
                        catch (Exception ex)
                        {
                            _dependencies.AuditManager.AuditError("Save ConfigSubCache access token fail: ", ex);
                            logger.Error(ex);
                        }
                    }

                    // Only the access token goes back to the caller; the refresh token is kept
                    // only in the stored response.
                    return pollResponse.AccessToken;
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "There exception has occured while trying to get Graph Api token with microsoft device flow. Exception Message: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Refresh tokens and save to database
        /// </summary>
        /// <param name="cacheObject">cache object  that has access token and refresh token to be refreshed</param>
        /// <param name="domain">The domain for refresh.</param>
        /// <param name="azureEnvironment">Azure environment to refresh with.</param>
        private DeviceFlowTokenResponse RefreshGraphToken(MicrosoftGraphOAuthCache cacheObject, string domain, int azureEnvironment)
        {
            ThrowIf.Argument.IsNull(cacheObject, nameof(cacheObject));
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));

            try
            {
                var refreshTokenClient = new HttpClient();

                HttpResponseMessage response;
                // Unlike the device code token request, the refresh URL includes the tenant domain
                // segment.
                var refreshTokenUri = new Uri($"{GetAzureAuthorityUrl(azureEnvironment)}/{domain}/oauth2/v2.0/token");
                var refreshTokenContent = new StringContent("grant_type=refresh_token&client_id=48837a79-ff85-4ac9-9afa-37c2f707331f&refresh_token=" + cacheObject.RefreshToken, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
                response = refreshTokenClient.PostAsync(refreshTokenUri, refreshTokenContent).Result;

                // A non-success status throws here, and the outer catch rewraps it as
                // MicrosoftDeviceFlowException with the original message.
                response.EnsureSuccessStatusCode();

                string tokenValue = response.Content.ReadAsStringAsync().Result;
                DeviceFlowTokenResponse refreshTokenResponse = JsonConvert.DeserializeObject<DeviceFlowTokenResponse>(tokenValue);
                try
                {
                    // The new response is stored in the background under the cache's access token
                    // name with key "0", and the parsed response is returned without waiting.
                    Task.Run(() =>
                    {
                        //Save tokens and refresh token to database
                        var authCacheName = cacheObject.GetAccessTokenName();

                        mireza.Common.Models.ConfigSubCacheModel subcache = new mireza.Common.Models.ConfigSubCacheModel
                        {
                            Key = "0",
                            Value = tokenValue,
                            Description = authCacheName
                        };

                        SaveSharedSubCaches(subcache);
                    });
                }
                catch (Exception ex)
                {
                    _dependencies.AuditManager.AuditError("Save ConfigSubCache access token fail: ", ex);
                    logger.Error(ex);
                }

                return refreshTokenResponse;
            }
            catch (Exception e)
            {
                // Every failure inside the try becomes MicrosoftDeviceFlowException carrying only
                // the message text; the original exception is not attached as the inner exception.
                throw new MicrosoftDeviceFlowException("There was an exception while trying to refresh Graph Api token: " + e.Message);
            }
        }

        /// <summary>
        /// Validate azure Token
        /// </summary>
        /// <param name="graphToken">the graph token</param>
        /// <param name="domain">The domain value</param>
        /// <param name="azureEnvironment">the azure enviroment</param>
        private void ValidateTenantDomain(string graphToken, string domain, int azureEnvironment)
        {
            // An empty token or domain throws before any request, and the catch below does not log
            // it.
            ThrowIf.Argument.IsEmpty(graphToken, nameof(graphToken));
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));

            try
            {
                using (var client = new HttpClient())
                {
                    // Calls /v1.0/domains on the environment's Graph base URL, sending the token
                    // as a bearer header.
                    var uri = new Uri(GetAzurePortalUrl(azureEnvironment) + "/v1.0/domains");
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", graphToken);
                    HttpResponseMessage response = client.GetAsync(uri).Result;

                    var responseContent = response.Content.ReadAsStringAsync().Result;

                    // Any status other than 200 throws with the raw response body as the message
                    // and no status set.
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        throw new AzureAdApplicationException(responseContent);
                    }

                    TenantResponse result = JsonConvert.DeserializeObject<TenantResponse>(responseContent);

                    // Exactly one entry is required, and its VerifiedDomains must contain the
                    // domain by exact, case-sensitive name; for example a tenant that verifies
                    // example.com fails for Example.com.
                    if (result?.Value != null && result?.Value.Count == 1)
                    {
                        if (result?.Value[0].VerifiedDomains?.Any(d => d.Name == domain) != true)
                        {
                            throw new AzureAdApplicationException(@"Exchange domain name: " + domain + @" was not found in Azure AD") { Status = AzureAdApplicationException.AzureAdApplicationStatus.AzureAdApplicationError };
                        }
                    }
                    else
                    {
                        // No list, an empty list or more than one entry are all treated as tenant
                        // not found.
                        throw new AzureAdApplicationException(@"Couldn't find tenant in Azure AD.") { Status = AzureAdApplicationException.AzureAdApplicationStatus.AzureAdApplicationError };
                    }
                }
            }
            catch (Exception e)
            {
                // Every validation failure is logged here and then rethrown unchanged, so callers
                // decide whether it becomes false, a refresh or an error response.
                logger.Error(e, "Exception in validate domain: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// method for device flow from user's browser popup
        /// </summary>
        /// <param name="azureEnvironment">the azure enviroment</param>
        /// <param name="isForConnection">is set true if selecting azure environment for connection</param>
        private DeviceFlowResponse RequestDeviceFlowCode(int azureEnvironment, bool isForConnection)
        {
            DeviceFlowResponse returnObject;
            try
            {
                logger.Info("Generating device with Code.");
                using (HttpClient client = new HttpClient())
                {
                    // The device code is requested from the authority of the selected environment
                    // with a fixed client id and scope list.
                    Uri uri = new Uri(GetAzureAuthorityUrl(azureEnvironment) + @"/oauth2/v2.0/devicecode");
                    var content = new StringContent(@"client_id=48837a79-ff85-4ac9-9afa-37c2f707331f&scope=https%3A%2F%2Fgraph.microsoft.com%2Fauditlogs.Read.All+https%3A%2F%2Fgraph.microsoft.com%2Fuser.read.all+https%3A%2F%2Fgraph.microsoft.com%2Fgroup.read.all+https%3A%2F%2Fgraph.microsoft.com%2Fapplication.Read.All+https%3A%2F%2Fgraph.microsoft.com%2FDirectory.AccessAsUser.All", System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
                    HttpResponseMessage response = client.PostAsync(uri, content).Result;
                    response.EnsureSuccessStatusCode();

                    string responseToken = response.Content.ReadAsStringAsync().Result;

                    returnObject = JsonConvert.DeserializeObject<DeviceFlowResponse>(responseToken);
                    // UrlDeviceFlow is set from the environment's endpoint suffix and overwrites
                    // whatever the response held.
                    returnObject.UrlDeviceFlow = GetAzureEndpointSuffix(azureEnvironment);

                    // Both codes are required: the device code is needed for the later token poll
                    // and the user code is what the user enters.
                    if (string.IsNullOrEmpty(returnObject?.UserCode) || string.IsNullOrEmpty(returnObject.DeviceCode))
                    {
                        throw new Exception("The Azure AD device code or user code is not returned from Azure AD request.");
                    }

                    try
                    {
                        // Only configuration requests cache the response, under
                        // DeviceCodeCacheName; for connections the client keeps the device code
                        // and sends it back to GenerateGraphTokenFromDeviceFlowForConnections.
                        if (!isForConnection)
                        {
                            Task.Run(() =>
                            {
                                string configurationId = _dependencies.ConfigurationProvider.CurrentConfigurationId.ToString();
                                ConfigurationEntry configurationEntity = dataAccessDependencies.ConfigurationRepository.GetById(new Guid(configurationId));
                                var jsonConfiguration = ConfigurationUtils.DeserializeConfiguration(configurationEntity.Configuration, configurationId, true);

                                var authCacheName = DeviceCodeCacheName;

                                // The full response, including the device code, is stored with key
                                // "0".
                                mireza.Common.Models.ConfigSubCacheModel subcache = new mireza.Common.Models.ConfigSubCacheModel
                                {
                                    Key = "0",
                                    Value = responseToken,
                                    Description = authCacheName
                                };

                                //Save tokens and refresh token to database
                                SaveSharedSubCaches(subcache);
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        _dependencies.AuditManager.AuditError("Save ConfigSubCache device code failed: ", ex);
                        logger.Error(ex);
                    }

                    logger.Info("User code and device code have been generated");
                    return returnObject;
                }

            }
            catch (Exception e)
            {
                logger.Error(e, "There exception has occured while trying to get User Code.");
                throw;
            }
        }

        /// <summary>
        /// Enables multi server migration for the current configuration
        /// </summary>
        /// <param name="token">the token</param>
        private void EnableMultiServerMigration(string token)
        {
            // An empty token throws before the configuration is changed.
            ThrowIf.Argument.IsEmpty(token, nameof(token));

            try
            {
                // MultiServerMigration is set on the in-memory current configuration before the
                // device flow save is sent through serviceCaller with the token.
                _dependencies.ConfigurationProvider.Configuration.MultiServerMigration = true;
                serviceCaller.SendCommand(() => SaveDeviceFlow(token));
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw;
            }
        }
    }
}
