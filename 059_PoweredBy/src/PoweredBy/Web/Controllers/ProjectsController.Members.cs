using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Platforms;
using PoweredBy.Web.Models.Projects;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Members that the project actions of the other ProjectsController files share: the state of
    /// several configurations, the summary of one, and the Graph device-flow data that the primary
    /// service stores for the current configuration.
    /// </summary>
    public partial class ProjectsController
    {
        /// <summary>
        /// The primary service's state of each configuration (keyed by configuration id).
        /// </summary>
        private Dictionary<Guid, MigrationProcessState> ApplyProjectMultipleConfigs(IEnumerable<ConfigurationEntry> configurations)
        {
            return (configurations ?? Enumerable.Empty<ConfigurationEntry>())
                .GroupBy(c => c.Id)
                .ToDictionary(g => g.Key, g => migrationServiceClient.GetMigrationProcessState(g.Key.ToString()).GetAwaiter().GetResult());
        }

        /// <summary>
        /// The summary of one configuration: its platforms, project, schedule, whether it runs
        /// now, and the volume cap of its project.
        /// </summary>
        private ActionResult<ConfigInfoModel> GetConfigInfoInternal(Guid configurationId)
        {
            try
            {
                var entry = dataAccessDependencies.ConfigurationRepository.GetById(configurationId);
                if (entry == null)
                {
                    return CreateErrorResponse<ConfigInfoModel>(ServerErrorTitleKey, ServerErrorMessageKey);
                }

                var configuration = configDependencies.CommonDependencies.ConfigurationProvider.GetConfiguration(configurationId);
                var project = dataAccessDependencies.ProjectRepository.GetById(entry.ProjectId);
                var schedule = GetScheduleInfo(configurationId);
                var state = serviceCaller.SendMessage(() => migrationServiceClient.GetMigrationProcessState(configurationId.ToString()).GetAwaiter().GetResult());

                return CreateSuccessResponse(new ConfigInfoModel
                {
                    ConfigurationId = entry.Id,
                    ConfigurationName = entry.Name,
                    ConfigurationType = entry.ConfigurationType,
                    ProjectId = entry.ProjectId,
                    ProjectName = project?.Name ?? project?.Domain,
                    Source = configuration.MigrationPlatform.MapSourcePlatformByMigrationPlatformExport(),
                    Destination = configuration.MigrationPlatformImport.MapDestinationPlatformByMigrationPlatformImport(),
                    InProgress = state == MigrationProcessState.Running,
                    IsScheduled = schedule?.IsScheduled ?? false,
                    ScheduleInfo = schedule?.Info,
                    ScheduleOn = schedule?.ScheduleOn,
                    VolumeCap = GetDomainVolumeCapInternal(entry.ProjectId, dataAccessDependencies.ProjectRepository, VolumeCapRequester),
                });
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Cannot read the information of configuration {0}", configurationId);
                return CreateErrorResponse<ConfigInfoModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Stores the device-flow data (the token response as JSON) of the current configuration
        /// through the primary service, which keeps it where the migration's token manager reads it.
        /// </summary>
        private void SaveDeviceFlow(string token)
        {
            ThrowIf.Argument.IsEmpty(token, nameof(token));
            var configurationId = _dependencies.ConfigurationProvider.CurrentConfigurationId;
            migrationServiceClient.MicrosoftGraphDeviceFlowDataSave(configurationId.ToString(), token).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The id under which the engine keeps a configuration's device code
        /// (MicrosoftGraphDeviceFlowOAuthHelper loads and saves "devicecode").
        /// </summary>
        private const string DeviceCodeCacheName = "devicecode";

        /// <summary>
        /// The key under which the delegated Graph token of the configuration's import (or export)
        /// tenant is kept: the same parameters GetDelegatedGraphToken looks the token up with.
        /// </summary>
        private string DelegatedGraphTokenKey(mireza.Migration.Core.Configuration configuration, bool isImport)
        {
            return new mireza.Migration.Core.OAuth.Microsoft.ObtainGraphAccessTokenParametersDelegated
            {
                Scope = mireza.Migration.SharePoint.Common.Authentication.MicrosoftAuthenticationManager.MicrosoftGraphScope(configuration.AzureEnvironment),
                ClientId = "48837a79-ff85-4ac9-9afa-37c2f707331f",
                ClientSecret = string.Empty,
                Tenant = GetExchangeWsDomainName(isImport),
                Environment = isImport ? configuration.AzureEnvironment : configuration.AzureEnvironmentExport
            }.BuildKey();
        }

        /// <summary>
        /// Stores a response (Value) under its cache name (Description) for the current
        /// configuration through the primary service: the device code where the engine reads the
        /// device code, anything else as a Graph token under that name.
        /// </summary>
        private void SaveSharedSubCaches(mireza.Common.Models.ConfigSubCacheModel subcache)
        {
            ThrowIf.Argument.IsNull(subcache, nameof(subcache));
            var configurationId = _dependencies.ConfigurationProvider.CurrentConfigurationId.ToString();
            if (subcache.Description == DeviceCodeCacheName)
            {
                migrationServiceClient.MicrosoftGraphDeviceFlowDataSave(configurationId, subcache.Value).GetAwaiter().GetResult();
                return;
            }

            var customerId = _dependencies.UserInfoProvider.CurrentUser?.CustomerId ?? Guid.Empty;
            migrationServiceClient.MicrosoftGraphTokenOAuth2Save(customerId.ToString(), configurationId, subcache.Description, subcache.Value)
                .GetAwaiter().GetResult();
        }
    }
}
