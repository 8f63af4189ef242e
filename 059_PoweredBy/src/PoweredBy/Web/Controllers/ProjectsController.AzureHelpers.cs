/*
 * Handles the Azure and Microsoft Graph side of project setup. It stores or refreshes delegated
 * Graph tokens for a platform connection or the current configuration, and starts PowerShell
 * functions on the tools service that create Azure AD applications, returning the generated
 * command id. It also maps an Azure environment number to its service URLs, drops cached
 * configurations, reads scan and export state from the migration service, and builds failed action
 * results. Token storage and refresh use the express-consent client id with an empty client
 * secret.
 */
using Autofac;
using AutoMapper;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Converter;
using MelveVia.Grpc.Common.Exceptions;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Comparers;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Microsoft;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OAuth.Microsoft;
using mireza.Migration.Core.OAuth.MicrosoftGraph;
using mireza.Migration.Core.PowerShell;
using mireza.Migration.ExchangeWS.PowerShell;
using mireza.Migration.PowerShell;
using mireza.Migration.PowerShell.Scripts;
using Newtonsoft.Json;
using NLog;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Models.Scheduling;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.Common;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Configuration;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Models.Projects;
using PoweredBy.Web.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Http;

namespace PoweredBy.Web.Controllers
{
    public partial class ProjectsController : BaseApiController
    {
        #region RefreshAccessToken
        /// <summary>
        /// Saves the delegated access token for a connection.
        /// </summary>
        /// <param name="token">The delegated access token.</param>
        /// <param name="connectionId">The unique identifier for a connection.</param>
        private void SaveGraphTokenForConnection(string token, int connectionId)
        {
            // Fails fast on an empty token, before the connection is loaded from the repository.
            ThrowIf.Argument.IsEmpty(token, nameof(token));
            try
            {
                var connection = _dependencies.PlatformConnectionRepository.GetById(connectionId);
                var tenant = connection.Domain;
                var instanceId = InstanceHelper.GetInstanceId();
                // The stored connection settings go through StringUtil.DeStr with this instance's
                // id before being parsed as JSON; the resulting AzureEnvironment picks the Graph
                // scope below.
                var connectionSettings = JsonConvert.DeserializeObject<ConnectionDetailsOfficeModel>(StringUtil.DeStr(connection.Settings, instanceId));

                var obtainTokenParameters = new ObtainGraphAccessTokenParametersDelegated
                {
                    Scope = mireza.Migration.SharePoint.Common.Authentication.MicrosoftAuthenticationManager.MicrosoftGraphScope(connectionSettings.AzureEnvironment),
                    ClientId = WebConstants.ExpressConsent_ClientId,
                    ClientSecret = string.Empty,
                    Tenant = tenant,
                    Environment = connectionSettings.AzureEnvironment
                };
                // The storage key is derived from scope, client, tenant and environment, so
                // changing any of these values changes the key the token is saved under.
                var key = obtainTokenParameters.BuildKey();
                // The token string is parsed here as a MicrosoftGraphToken; malformed JSON throws
                // inside the try and is logged and rethrown.
                GraphTokenProvider.SaveTokenForConnection
                (
                    connectionId,
                    _dependencies.ConnectionFactory.ConnectionString,
                    instanceId,
                    key,
                    JsonConvert.DeserializeObject<MicrosoftGraphToken>(token)
                );
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // A bare throw rethrows the original exception with its stack trace after logging,
                // so callers still see the failure.
                throw;
            }
        }

        /// <summary>
        /// Refreshes the delegated access token for a given primary configuration.
        /// </summary>
        /// <param name="token">The delegated access token.</param>
        /// <param name="isImporting">If set to <c>true</c> when using a source connection, otherwise when using a destination connection.</param>
        /// <param name="environment">The environment in which Azure app is in (e.g. Commercial, US Gov GCC, US Gov GCC High...)</param>
        private void StartMultiServerMigration(string token, bool isImporting, AzureEnvironment environment)
        {
            ThrowIf.Argument.IsEmpty(token, nameof(token));
            try
            {
                // This mutates the configuration instance held by the provider;
                // MultiServerMigration stays true even if the refresh below fails.
                var migration = _dependencies.ConfigurationProvider.Configuration;
                migration.MultiServerMigration = true;
                // Scope comes from the configuration's AzureEnvironment, while Environment comes
                // from the caller's argument; the tenant is the source domain when importing and
                // the destination domain otherwise.
                var obtainTokenParameters = new ObtainGraphAccessTokenParametersDelegated
                {
                    Scope = mireza.Migration.SharePoint.Common.Authentication.MicrosoftAuthenticationManager.MicrosoftGraphScope(migration.AzureEnvironment),
                    ClientId = WebConstants.ExpressConsent_ClientId,
                    ClientSecret = string.Empty,
                    Tenant = GetExchangeWsDomainName(isImporting),
                    Environment = environment,
                };
                // The refresh runs on the tools service with the current user's id, through
                // serviceCaller rather than a direct call.
                serviceCaller.SendCommand(() =>
                    toolsService.RefreshDelegatedAccessToken(migration, token, obtainTokenParameters, _dependencies.UserInfoProvider.CurrentUser.UserId));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }
        #endregion

        #region Actions

        #region Private
        /// <summary>
        /// Starts certificate-based app creation for a saved configuration: the stored
        /// configuration is loaded and deserialized, script parameters are generated for it, and
        /// the returned id identifies the started PowerShell function.
        /// </summary>
        private string StartCreateAzureApplicationScriptForConfiguration(CreateAzureApplicationScriptModel model)
        {
            var dbConfiguration = dataAccessDependencies.ConfigurationRepository.GetById(model.ConfigurationId);
            var configuration = ConfigurationUtils.DeserializeConfiguration(dbConfiguration.Configuration, model.ConfigurationId, true);
            var tempFolder = _dependencies.LocationManager.GetTempFolder(false);
            // The first argument is the negation of IsImport, so an import model generates
            // parameters for the other side of the migration.
            var powerShellParams = ExchangePowershellUtil.GenerateCreateAzureApplicationScriptParams(!model.IsImport, configuration, tempFolder, null);

            var context = PowerShellFunctions.Contexts.CreateAzureAdApplication("", model.GraphToken, powerShellParams.CertificateFolder,
                powerShellParams.CertificateName, powerShellParams.CertificatePassword, powerShellParams.AppName, model.AzureEnvironment);

            // A fresh GUID per call gives each started function its own id, which is also the
            // return value.
            var commandInput = new StartPowerShellFunction
            {
                Id = Guid.NewGuid().ToString(),
                Context = context,
                UserId = _dependencies.UserInfoProvider.CurrentUser.UserId,
                ConfigurationId = model.ConfigurationId,
                CustomerId = _dependencies.UserInfoProvider.CurrentUser.CustomerId,
                ProjectId = dbConfiguration.ProjectId,
                ContextParameters = new Dictionary<string, object>
                {
                    { PowerShellFunctions.Keys.IS_IMPORT, model.IsImport },
                    { PowerShellFunctions.Keys.IS_DELEGATED, true }
                },
                Timeout = DefaultTimeout
            };

            // The id is returned once the command is handed to the tools service; no script output
            // is read here.
            serviceCaller.SendCommand(() => toolsService.StartPowerShellFunction(commandInput));
            return commandInput.Id;
        }

        /// <summary>
        /// Creates the azure ad application delegated.
        /// </summary>
        /// <param name="model">The project configuration model.</param>
        private string StartCreateAzureApplicationScriptForPlatform(CreateAzureApplicationScriptModel model)
        {
            // Plain string concatenation, so any separator between the domain and the redirect
            // path must already be in Domain or in the constant.
            var redirectUri = model.Domain + WebConstants.MigrationRedirectUrl;
            var certificateFolder = _dependencies.LocationManager.GetTempFolder(false);
            // A new 30-character certificate password is generated on every call and passed only
            // into the PowerShell context.
            var certificatePassword = new SecurePasswordGenerator().Generate(30);

            // Here the redirect URI sits in the position where the configuration variant passes
            // the certificate name; the app name is formatted with the platform connection id.
            var context = PowerShellFunctions.Contexts.CreateAzureAdApplication("", model.GraphToken, certificateFolder, redirectUri,
                certificatePassword, string.Format(WebConstants.AzureAdCertificateAppName, model.PlatformConnectionId), model.AzureEnvironment);

            // Only PlatformConnectionId ties this command to its target; ProjectId and
            // ConfigurationId are left at their defaults.
            var commandInput = new StartPowerShellFunction
            {
                Id = Guid.NewGuid().ToString(),
                Context = context,
                PlatformConnectionId = model.PlatformConnectionId,
                UserId = _dependencies.UserInfoProvider.CurrentUser.UserId,
                CustomerId = _dependencies.UserInfoProvider.CurrentUser.CustomerId,
                ContextParameters = new Dictionary<string, object>
                {
                    { PowerShellFunctions.Keys.IS_IMPORT, model.IsImport },
                    { PowerShellFunctions.Keys.IS_DELEGATED, true }
                },
                Timeout = DefaultTimeout
            };

            serviceCaller.SendCommand(() => toolsService.StartPowerShellFunction(commandInput));
            return commandInput.Id;
        }

        /// <summary>
        /// Creates the azure ad application delegated.
        /// </summary>
        /// <param name="model">The project configuration model.</param>
        /// <param name="accessToken">An access token to use during PowerShell execution.</param>
        private string StartCreateAzureApplicationDelegatedScript(CreateAzureApplicationScriptModel model, string accessToken)
        {
            Configuration configuration;
            var projectId = Guid.Empty;

            // A positive PlatformConnectionId selects the connection path and leaves projectId as
            // Guid.Empty; with 0, for example, and ConfigurationId 5, configuration 5 is loaded
            // and its ProjectId used.
            if (model.PlatformConnectionId > 0)
            {
                configuration = ConnectionConfigurationHelper.MergeConnectionToConfiguration(model.PlatformConnectionId, null);
            }
            else
            {
                var dbConfiguration = dataAccessDependencies.ConfigurationRepository.GetById(model.ConfigurationId);
                projectId = dbConfiguration.ProjectId;
                configuration = ConfigurationUtils.DeserializeConfiguration(dbConfiguration.Configuration, model.ConfigurationId, true);
            }

            // Redirect URIs are built from the current request's scheme and authority joined by
            // the separator constant, so they point back at the host that served this request.
            var powerShellParams = ExchangePowershellUtil.GenerateCreateAzureApplicationDelegatedScriptParams(!model.IsImport, configuration, Request.RequestUri.Scheme + WebConstants.BaseUrlSeparator + Request.RequestUri.Authority, null);

            // Uses the accessToken argument rather than model.GraphToken, unlike the two
            // certificate-based variants.
            var context = PowerShellFunctions.Contexts.CreateAzureAdApplicationDelegated("", powerShellParams.RedirectUris, accessToken,
                powerShellParams.AppName, model.AzureEnvironment);

            // Both ConfigurationId and PlatformConnectionId are copied from the model, whichever
            // path chose the configuration.
            var commandInput = new StartPowerShellFunction
            {
                Id = Guid.NewGuid().ToString(),
                CustomerId = _dependencies.UserInfoProvider.CurrentUser.CustomerId,
                UserId = _dependencies.UserInfoProvider.CurrentUser.UserId,
                ProjectId = projectId,
                Context = context,
                ConfigurationId = model.ConfigurationId,
                PlatformConnectionId = model.PlatformConnectionId,
                ContextParameters = new Dictionary<string, object>
                {
                    {PowerShellFunctions.Keys.IS_IMPORT, model.IsImport},
                    {PowerShellFunctions.Keys.IS_DELEGATED, true}
                },
                Timeout = DefaultTimeout
            };

            serviceCaller.SendCommand(() => toolsService.StartPowerShellFunction(commandInput));
            return commandInput.Id;
        }

        /// <summary>
        /// Builds a failed PowerShell result after logging and auditing; ex must not be null, since
        /// its Message is read unconditionally, while message is returned to the client as the
        /// output value.
        /// </summary>
        private ActionResult<PowerShellReturnOutput> CreateFailedPowerShellResult(Exception ex, string message)
        {
            logger.Error(ex, ServerLogMessage.ErrorStartingScript);
            Dependencies.AuditManager.AuditError("ScheduleNowButtonClick", ex);

            var result = new ActionResult<PowerShellReturnOutput>
            {
                Status = new Status
                {
                    Success = false,
                    Message = ex.Message
                },
                Value = new PowerShellReturnOutput { Value = message }
            };

            return result;
        }

        #endregion

        #endregion

        #region Creation and assignment functions

        /// <summary>
        /// Copies the entry's Name into the serialized configuration blob so both agree, then saves
        /// the entry as the current user.
        /// </summary>
        private void SaveConfigurationWithName(ConfigurationEntry projectConfiguration, bool isImport)
        {
            var configuration = ConfigurationUtils.DeserializeConfiguration(projectConfiguration.Configuration, projectConfiguration.Id, true);
            configuration.ConfigurationName = projectConfiguration.Name;
            projectConfiguration.Configuration = ConfigurationUtils.SerializeConfiguration(configuration, projectConfiguration.Id);
            var userId = configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserId;
            dataAccessDependencies.ConfigurationRepository.Update(projectConfiguration, userId);
            // Runs after the update and asks the provider for this configuration again with the
            // true flag.
            configDependencies.CommonDependencies.ConfigurationProvider.GetConfiguration(projectConfiguration.Id, true);
        }

        #endregion

        #region Common & private fields

        private string GetAzureAuthorityUrl(int azureEnv)
        {
            // Casts the raw number to AzureEnvironment; any value without a case, including
            // numbers outside the enum, throws ArgumentOutOfRangeException.
            switch ((AzureEnvironment)azureEnv)
            {
                case AzureEnvironment.CommonAzure:
                // Germany shares the commercial value in this mapping.
                case AzureEnvironment.GermanyAzure:
                    return "https://webmail.protection.outlook.com";

                case AzureEnvironment.USGovEnvironment:
                    return "https://gcweb.apps.mil";

                case AzureEnvironment.USGovHighEnvironment:
                // Gov High and DoD share one value here, though the portal mapping below gives
                // each its own.
                case AzureEnvironment.USGovDODEnvironment:
                    return "https://webmail.apps.mil";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private string GetAzurePortalUrl(int azureEnv)
        {
            // Each of the four government and commercial groups maps to its own service endpoint;
            // unmatched values throw.
            switch ((AzureEnvironment)azureEnv)
            {
                case AzureEnvironment.CommonAzure:
                case AzureEnvironment.GermanyAzure:
                    return "https://outlook.office365.com/EWS/Exchange.asmx";

                case AzureEnvironment.USGovEnvironment:
                    return "https://gcews.office365.us/EWS/Exchange.asmx";

                case AzureEnvironment.USGovHighEnvironment:
                    return "https://ews.office365.us/EWS/Exchange.asmx";
                case AzureEnvironment.USGovDODEnvironment:
                    return "https://ews.gov.us/EWS/Exchange.asmx";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private string GetAzureEndpointSuffix(int azureEnv)
        {
            // Unlike the two mappings above, unknown values fall through to the commercial Graph
            // root instead of throwing; only USGovEnvironment throws.
            switch ((AzureEnvironment)azureEnv)
            {
                case AzureEnvironment.CommonAzure:
                case AzureEnvironment.GermanyAzure:
                    return "https://graph.microsoft.com";

                case AzureEnvironment.USGovEnvironment:
                    throw new ArgumentOutOfRangeException(nameof(azureEnv));
                case AzureEnvironment.USGovHighEnvironment:
                case AzureEnvironment.USGovDODEnvironment:
                    return "https://graph.microsoft.us";
                default:
                    // For example, a value of 99 returns the commercial Graph root here, while
                    // GetAzureAuthorityUrl would throw for it.
                    return "https://graph.microsoft.com";
            }
        }

        /// <summary>
        /// Determines whether the specified project is the currently selected project.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <returns>
        ///   <c>true</c> if the specified project is the currently selected project; otherwise, <c>false</c>.
        /// </returns>
        private bool IsCurrentProject(ProjectModel project)
        {
            // Compares against the project id held by the user info provider, so the result
            // follows whatever project the current user has selected.
            return project.Id == configDependencies.CommonDependencies.UserInfoProvider.ProjectId;
        }

        /// <summary>
        /// Gets the project type model.
        /// </summary>
        /// <param name="projectConfigurationType">Type of the project configuration.</param>
        private ProjectTypeModel CreateProjectTypeModel(ProjectConfigurationType projectConfigurationType)
        {
            // The enum value is kept as Id, and its localized display text becomes Text.
            return new ProjectTypeModel
            {
                Id = projectConfigurationType,
                Text = Dependencies.LocalizationProvider.GetLocalizedEnumField(projectConfigurationType)
            };
        }

        private ExportMigrationHistoryFromRedisToSqliteState GetExportMigrationHistoryState()
        {
            // Blocks on the async call with Result; a faulted task surfaces as an
            // AggregateException.
            var result = migrationServiceClient.CheckExportMigrationHistoryStateAsync().Result;
            return result;
        }

        private EnvironmentMigrationScanStatusModel GetEnvironmentScanState()
        {
            // Same blocking pattern: the caller waits for the scan state and failures arrive
            // wrapped in AggregateException.
            var result = migrationServiceClient.GetEnvironmentScanState().Result;
            return result;
        }

        private void RemoveCachedConfiguration(Guid projectId)
        {
            // Uses the same cache-key function as RemoveCachedConfigurationKey, here with a
            // project id.
            cacheProvider.Remove(ConfigurationContextFilter.ConfigurationCacheKey(projectId));
        }

        internal static bool IsScanInProgress(EnvironmentScannerStatus value)
        {
            // NotStarted and Unknown count as in progress, so only the remaining statuses are
            // treated as finished.
            return value == EnvironmentScannerStatus.NotStarted ||
                   value == EnvironmentScannerStatus.Running ||
                   value == EnvironmentScannerStatus.Unknown;
        }

        private void RemoveCachedConfigurationKey(Guid projectConfigurationId)
        {
            // Same key builder as RemoveCachedConfiguration, applied to a configuration id
            // instead.
            cacheProvider.Remove(ConfigurationContextFilter.ConfigurationCacheKey(projectConfigurationId));
        }

        private ProjectConfigurationModel MapHierarchyConfiguration(HierarchyConfigurationEntry projectConfigurationHierarchy)
        {
            // Passes the entry's child configurations so the model keeps the hierarchy.
            var result = BuildProjectConfigurationModel(projectConfigurationHierarchy, projectConfigurationHierarchy.ChildConfigurations);
            return result;
        }

        private ProjectConfigurationModel MapExtendedConfiguration(ExtendedConfigurationEntry projectConfigurationEntry)
        {
            // An extended entry has no children, so null is passed in their place.
            var result = BuildProjectConfigurationModel(projectConfigurationEntry, null);
            return result;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Unlike CreateFailedPowerShellResult, ex may be null here: logging and auditing are then
        /// skipped and the status message is null.
        /// </summary>
        private ActionResult<DelegatedADPowerShellReturnOutput> CreateFailedDelegatedResult(Exception ex, string message, bool invalidAccessTokenForConnections)
        {
            if (ex != null)
            {
                logger.Error(ex, ServerLogMessage.ErrorStartingScript);
                Dependencies.AuditManager.AuditError("ScheduleNowButtonClick", ex);
            }

            // AccessTokenIsInvalid carries the caller's flag so the client can tell an expired or
            // rejected token apart from other failures.
            var result = new ActionResult<DelegatedADPowerShellReturnOutput>
            {
                Status = new Status
                {
                    Success = false,
                    Message = ex?.Message
                },
                Value = new DelegatedADPowerShellReturnOutput
                {
                    Value = message,
                    AccessTokenIsInvalid = invalidAccessTokenForConnections
                }
            };

            return result;
        }

        #endregion
    }
}
