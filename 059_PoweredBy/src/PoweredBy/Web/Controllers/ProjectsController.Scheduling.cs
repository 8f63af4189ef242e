using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Services.AutoResolve;
using mireza.Migration.Core;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Models.Scheduling;
using PoweredBy.Domain.Platforms;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.Common;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Models.Projects;
using PoweredBy.Web.Utils;
using System.Reflection;
using System.Threading.Tasks;
using NLog;

namespace PoweredBy.Web.Controllers
{
    public partial class ProjectsController : BaseApiController
    {
        // Generates a ProjectConfigurationModel from a ConfigurationEntry
        private ProjectConfigurationModel BuildProjectConfigurationModel(ExtendedConfigurationEntry configurationEntry, List<ChildConfigurationEntry> childEntries)
        {
            if (configurationEntry == null)
            {
                throw new ArgumentNullException(@"configurationEntry");
            }

            // Get the configuration for the given configuration ID
            var configuration = configDependencies.CommonDependencies.ConfigurationProvider.GetConfiguration(configurationEntry.Id, false);
            // Check if the migration platform is PimoCloud, PimoCloudShared, PimoCloud_Test, or Progress
            // If so, return null
            // (PimoCloud, PimoCloudShared, PimoCloud_Test and Progress, which yielded no model here, are no
            // members of MigrationPlatformExport: no configuration names them, so every platform gets a model.)

            // Get the source and destination migration platform info
            var sourceMigPlatformInfo = PlatformsConverter.GetSourceMigrationPlatformInfo(configuration.MigrationPlatform);
            var destMigPlatformInfo =
                PlatformsConverter.GetDestinationMigrationPlatformInfo(configuration.MigrationPlatformImport);

            // Get the schedule info for the configuration
            var scheduleInfo = GetScheduleInfo(configurationEntry.ScheduleEntry);

            // If the service call fails, this stays null and the status falls back to Stopped. The
            // project is then listed as neither in progress nor queued, and the page is still
            // built.
            Dictionary<string, MigrationProcessState>? overallStatuses = null;
            try
            {
                // Get the running overall migrations
                overallStatuses = serviceCaller.SendMessage(()=>migrationServiceClient.GetRunningOverallMigrations().Result);
            }
            catch (ServiceCommunicationException ex)
            {
                logger.Error(ex, @"Cannot get running overall migrations.");
            }

            var status = MigrationProcessState.Stopped;
            if (overallStatuses != null)
            {
                // Initialize the current project statuses list
                var currentProjectStatuses = new List<MigrationProcessState>();
                // Create a list of configuration IDs to search for
                var configIds = new List<string>
                {
                    configurationEntry.Id.ToString()
                };
                // Add child configuration IDs to the list if there are any
                if (childEntries != null && childEntries.Count > 0)
                {
                    // Child IDs are included so that a parent shows as running or queued when any
                    // of its children is.
                    configIds.AddRange(childEntries.Select(e => e.Id.ToString()));
                }
                // Loop through the list of configuration IDs
                foreach (var confId in configIds)
                {
                    // Check if the overall status for the configuration ID exists in the dictionary
                    if (overallStatuses.TryGetValue(confId, out var overallStatus))
                    {
                        // Add the overall status to the list of current project statuses
                        currentProjectStatuses.Add(overallStatus);
                    }
                }
                // Check if the current project statuses list has any items
                if (currentProjectStatuses.Count > 0)
                {
                    // Check if any of the current project statuses are Running
                    if (currentProjectStatuses.Any(e => e == MigrationProcessState.Running))
                    {
                        // Set the overall status to Running
                        status = MigrationProcessState.Running;
                    }
                    // Otherwise, check if any of the current project statuses are InQueue
                    else if (currentProjectStatuses.Any(e => e == MigrationProcessState.ScheduledStart))
                    {
                        // Set the overall status to InQueue
                        status = MigrationProcessState.ScheduledStart;
                    }
                }
            }

            // Create the project configuration model
            var projectConfigurationModel = new ProjectConfigurationModel
            {
                InProgress = status == MigrationProcessState.Running,
                InQueue = status == MigrationProcessState.ScheduledStart,
                Date = configurationEntry.CreatedOn.ToString(@"MM/dd/yyyy H:mm tt"),
                CreatedAt = configurationEntry.CreatedOn,
                Id = configurationEntry.Id,
                IsNew = configurationEntry.IsNew,
                ConfigurationType = configurationEntry.ConfigurationType,

                Archive = configurationEntry.Archive + (childEntries?.Sum(add => add.Archive) ?? 0),
                Name = configurationEntry.Name,
                Source = sourceMigPlatformInfo.Name,
                SourcePlatformImage = @"url(" + sourceMigPlatformInfo.PlatformImage + @")",

                Destination = destMigPlatformInfo.Name,
                DestinationPlatformImage = @"url(" + destMigPlatformInfo.PlatformImage + @")",

                ShowImapAction = (configuration.MigrationPlatform == MigrationPlatformExport.Imap),
                ShowOffice365Action = configuration.MigrationPlatform == MigrationPlatformExport.Office365 ||
                                      configuration.MigrationPlatformImport == MigrationPlatformImport.Office365,
                ShowFileSystemAction = configuration.MigrationPlatform == MigrationPlatformExport.FileSystem,
                ShowDropboxAction = configuration.MigrationPlatform == MigrationPlatformExport.Dropbox,
                ShowGoogleAction = configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration || configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorage || configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage || configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps
            };

            // Handle schedule info based on configuration type and child entries
            if (childEntries != null)
            {
                // A parent receives the full schedule details. A child receives only the Scheduled
                // flag, and only while it is neither running nor queued.
                if (projectConfigurationModel.ConfigurationType == ConfigurationType.Parent)
                {
                    projectConfigurationModel.Scheduled = scheduleInfo.IsScheduled;
                    projectConfigurationModel.ScheduleInfo = scheduleInfo.Info;
                    projectConfigurationModel.ScheduleOn = scheduleInfo.ScheduleOn;
                }
                else if (projectConfigurationModel.ConfigurationType == ConfigurationType.Child && !projectConfigurationModel.InProgress && !projectConfigurationModel.InQueue)
                {
                    if (scheduleInfo.IsScheduled)
                    {
                        projectConfigurationModel.Scheduled = scheduleInfo.IsScheduled;
                    }
                    else
                    {
                        // If the child has no schedule of its own, it is marked scheduled when any
                        // entry in the passed list is scheduled.
                        projectConfigurationModel.Scheduled = childEntries.Any(add => add.Scheduled);
                    }
                }
            }
            else
            {
                // Without a child list, the configuration is treated as standalone and receives
                // the full schedule details.
                projectConfigurationModel.Scheduled = scheduleInfo.IsScheduled;
                projectConfigurationModel.ScheduleInfo = scheduleInfo.Info;
                projectConfigurationModel.ScheduleOn = scheduleInfo.ScheduleOn;
            }

            return projectConfigurationModel;
        }


        /// <summary>
        /// Cancels the scheduled migration for the given configuration ID.
        /// </summary>
        /// <param name="configurationId">The ID of the configuration to cancel the scheduled migration for.</param>
        private void DeleteScheduling(Guid configurationId, Guid customerId)
        {
            logger.Info(@"Removing scheduled migration for configurationId: {0}, customerId: {1}", configurationId, customerId);

            // Delete the scheduled migration from the repository
            dataAccessDependencies.MigrationSchedulingRepository.Delete(configurationId);
        }

        /// <summary>
        /// Gets the project configurations for a given parent configuration ID.
        /// </summary>
        /// <param name="parentConfigurationId">The parent configuration ID.</param>
        /// <returns>The list of ProjectConfigurationModels.</returns>
        private List<ProjectConfigurationModel> GetHierarchyProjectConfigurations(Guid parentConfigurationId)
        {
            return dataAccessDependencies.ConfigurationRepository.GetHierarchyConfigurations(parentConfigurationId)
                .Select(MapHierarchyConfiguration).Where(e=>e!=null).ToList();
        }

        /// <summary>
        /// Gets the project configurations for a given project ID.
        /// </summary>
        /// <param name="projectId">The project ID.</param>
        /// <returns>The list of ProjectConfigurationModels.</returns>
        private List<ProjectConfigurationModel> GetParentProjectConfigurations(Guid projectId)
        {
            return dataAccessDependencies.ConfigurationRepository.GetParentConfigurationWithChilds(projectId)
                .Select(MapExtendedConfiguration).Where(e => e != null).ToList();
        }

        /// <summary>
        /// Fills the models with validation errors, license info and migration phase.
        /// </summary>
        /// <param name="projectsConfigurationModels">The models to be filled.</param>
        /// <returns>The filled models.</returns>
        private List<ProjectConfigurationModel> PopulateProjectDetails(List<ProjectConfigurationModel> projectsConfigurationModels, LicenseInfo licenseInfo)
        {
            var licInfo = licenseInfo;
            // Iterations run concurrently, and each one writes only to its own model. The list
            // itself is not reordered or resized, and the same instance is returned.
            Parallel.ForEach(projectsConfigurationModels, model =>
            {
                var configuration = configDependencies.CommonDependencies.ConfigurationProvider.GetConfiguration(
                    model.Id, false);

                // Set the ShowSourceImpersonationScript and ShowDestImpersonationScript properties
                var sourcePlatform = configuration.MigrationPlatform;
                var destinationPlatform = configuration.MigrationPlatformImport;
                model.ShowSourceImpersonationScript = PlatformVersionHelper.IsExportPlatformHostedExchangeAndO365And2007Plus(sourcePlatform);
                model.ShowDestImpersonationScript = PlatformVersionHelper.IsImportPlatformO365AndExchange2007Plus(destinationPlatform);

                // Validate the configuration and get the error and warning lists
                this.ConfigurationValidator.Validate(model.Id, configuration, null, licInfo,
                    out var warnings, out var errors);

                // Map the license info to the model
                model.LicenseInfo = LicenseController.MapLicenseInfoModel(configuration.ImportDomain, configuration.MigrationPlatform, configuration.MigrationPlatformImport, licInfo, ConfigurationValidator, this.Dependencies.LocalizationProvider);

                // Set the configuration errors
                model.ConfigurationErrors = FilterBlockingErrors(warnings.Concat(errors).ToList());

                // The state is derived from the model after its errors have been set, so this line
                // must stay after ConfigurationErrors is assigned.
                model.State = GetConfigurationType(model);

                model.MigrationPhase = (int)configuration.MigrationPhase;
                
                // The UI receives both the numeric phase and its enum name.
                model.MigrationPhaseDescription = configuration.MigrationPhase.ToString();
            });

            return projectsConfigurationModels;
        }

        /// <summary>
        /// Handles the error count for a list of configuration errors.
        /// </summary>
        /// <param name="errors">The list of configuration errors.</param>
        /// <returns>The filtered list of configuration errors.</returns>
        private List<ConfigurationError> FilterBlockingErrors(List<ConfigurationError> errors)
        {
            // A lone Cancelled error is hidden so the project is not shown as blocked. If
            // Cancelled appears together with any other warning or error, the whole list is
            // returned unchanged.
            if (errors.Count == 1)
            {
                if (errors.Any(e => e.ErrorCode == (int)MigrationErrorCode.Cancelled))
                {
                    return new List<ConfigurationError>();
                }
            }
            return errors;
        }

        private void ProcessConfigurationById(Guid id)
        {
            var configurationEntry = dataAccessDependencies.ConfigurationRepository.GetById(id);
            if (configurationEntry == null)
            {
                // The message includes the customer ID to help trace lookups made under the wrong
                // customer.
                throw new InvalidOperationException(string.Format(@"Configuration {0} for customer {1} is not found", id, configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId));
            }

            SaveConfigurationWithName(configurationEntry, false);
        }

        /// <summary>
        /// Configurates the MigrationSettings as stub.
        /// </summary>
        /// <param name="configuration">Configuration to extend.</param>
        /// <param name="stubDomain">The domain to set to all stub variables.</param>
        /// <param name="destinationPlatform">The destination platform data to set to all stub variables.</param>
        private void ConfigureMigrationTarget(mireza.Migration.Core.Configuration configuration, string stubDomain, int destinationPlatform)
        {
            configuration.GMailDomain = stubDomain;
            configuration.GoogleCloudStorageDomainNameImport = stubDomain;
            configuration.AzureStorageDomainNameImport = stubDomain;
            configuration.AmazonStorageDomainNameImport = stubDomain;
            configuration.ExchangeWsDomainName = stubDomain;
            configuration.DropboxDomain = stubDomain;

            // Reflection clears every property marked with PersistedFileAttribute, so the stub
            // keeps no file paths.
            foreach (var property in configuration.GetType().GetProperties().Where(ex => Attribute.IsDefined(ex, typeof(PersistedFileAttribute))))
            {
                property.SetValue(configuration, string.Empty);
            }

            configuration.DomainReplacementsFile = string.Empty;
            configuration.CustomImagePath = string.Empty;

            configuration.SqlConnectionString = this.Dependencies.ConnectionFactory.ConnectionString;
            configuration.DatabaseProvider = this.Dependencies.ConnectionFactory.DatabaseProvider;
            configuration.UseHybridDb = true;
            configuration.MultiServerMigration = true;

            // Zero or a negative value keeps the existing import platform.
            if (destinationPlatform > 0)
            {
                configuration.MigrationPlatformImport = PoweredBy.Domain.Platforms.PlatformsConverter.MapMigrationPlatformImportByDestinationPlatform((DestinationPlatform)destinationPlatform);
            }
        }
        /// <summary>
        /// Schedules a migration.
        /// </summary>
        /// <param name="parameters">The parameters for the scheduled migration.</param>
        /// <returns>The result of the schedule migration operation.</returns>
        [HttpPost, AuthorizeAction(AccessLevel.Admin)]
        public NotificationActionResult ScheduleMigration([FromBody][ConfigBinding(ColumnRole.NoLogging)] ScheduleMigrationParameters parameters)
        {
            try
            {
                // Get the overall migration status
                var status = serviceCaller.SendMessage(() => migrationServiceClient.GetOverallMigrationStatus(configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId, parameters.ConfigurationId));

                // Check the overall migration status
                switch (status)
                {
                    // Fatal and Warning also count as an active project and block scheduling,
                    // along with Running and ScheduledStart.
                    case MigrationProcessState.Running:
                    case MigrationProcessState.ScheduledStart:
                    case MigrationProcessState.Fatal:
                    case MigrationProcessState.Warning:
                        {
                            // Notify the user that the project is already running
                            var notifyAlreadyRunning = PublishUserWarningNotification(NotificationMessage.Create("Migration couldn't be scheduled."), NotificationMessage.Create("Project is already running."));
                            return CreateErrorResponse(notifyAlreadyRunning);
                        }
                }

                switch (parameters.ScheduleType)
                {
                    case ScheduleType.ByDateTime:
                        // Schedule a migration for a specific date and time
                        if (DateTime.UtcNow.AddMinutes(10) > (parameters.ScheduleOn ?? default(DateTime)) && parameters.RepeatType == ScheduleRepeatType.None)
                        {
                            var notifyWrongDate = PublishUserWarningNotification(NotificationMessage.Create("Migration couldn't be scheduled."), NotificationMessage.Create("Start date time cannot be less or equal than current date time"));
                            return CreateErrorResponse(notifyWrongDate);
                        }

                        // The 31-day upper bound applies to both one-shot and repeating schedules.
                        // For example, on the 1st at 12:00 UTC, a start on the 1st of the next
                        // month is accepted and a start on the 3rd is refused.
                        if (DateTime.UtcNow.AddDays(31) < (parameters.ScheduleOn ?? default(DateTime)))
                        {
                            var notifyMoreThanAMonth = PublishUserWarningNotification(NotificationMessage.Create("Migration couldn't be scheduled."), NotificationMessage.Create("Start date time cannot be greater than month"));
                            return CreateErrorResponse(notifyMoreThanAMonth);
                        }

                        var model = new ScheduleByDateTimeModel
                        {
                            ConfigurationId = parameters.ConfigurationId,
                            UserContext = configDependencies.CommonDependencies.UserContext as UserContext,
                            ScheduleOn = parameters.ScheduleOn ?? default(DateTime),
                            RepeatType = parameters.RepeatType ?? ScheduleRepeatType.None
                        };

                        // Only the schedule variant's serialized model is stored in Data. The type
                        // column tells readers how to parse it.
                        dataAccessDependencies.MigrationSchedulingRepository.Insert(new MigrationSchedulingEntry
                        {
                            ConfigurationId = parameters.ConfigurationId,
                            ScheduleType = ScheduleType.ByDateTime,
                            Data = model.ToString()
                        });

                        break;
                    case ScheduleType.ByConfigurationCompleted:
                        // Schedule a migration for a configuration that has completed
                        if (dataAccessDependencies.ConfigurationRepository.GetById(parameters.CompletedConfigurationId ?? default(Guid)) == null)
                        {
                            var notifyWrongConfiguration = PublishUserWarningNotification(NotificationMessage.Create("Migration couldn't be scheduled."), NotificationMessage.Create("There is no configuration with this ID"));
                            return CreateErrorResponse(notifyWrongConfiguration);
                        }

                        var scheduleCompleteModel = new ScheduleByConfigurationCompleteModel
                        {
                            ConfigurationId = parameters.ConfigurationId,
                            UserContext = configDependencies.CommonDependencies.UserContext as UserContext,
                            CompletedConfigurationId = parameters.CompletedConfigurationId ?? default(Guid)
                        };

                        dataAccessDependencies.MigrationSchedulingRepository.Insert(new MigrationSchedulingEntry()
                        {
                            ConfigurationId = parameters.ConfigurationId,
                            ScheduleType = ScheduleType.ByConfigurationCompleted,
                            Data = scheduleCompleteModel.ToString()
                        });
                        break;
                    case ScheduleType.ByConfigurationCompletePercent:
                        // Schedule a migration for a configuration that has completed a certain percentage
                        if (dataAccessDependencies.ConfigurationRepository.GetById(parameters.CompletedConfigurationId ?? default(Guid)) == null)
                        {
                            var notifyWrongConfiguration = PublishUserWarningNotification(NotificationMessage.Create("Migration couldn't be scheduled."), NotificationMessage.Create("There is no configuration with this ID"));
                            return CreateErrorResponse(notifyWrongConfiguration);
                        }

                        // CompletedPercent must be between 1 and 99 inclusive. The 0 and 100
                        // endpoints are refused.
                        if (parameters.CompletedPercent is < 1 or > 99)
                        {
                            var notifyWrongPercent = PublishUserWarningNotification(NotificationMessage.Create("Migration couldn't be scheduled."), NotificationMessage.Create("There is no configuration with this ID"));
                            return CreateErrorResponse(notifyWrongPercent);
                        }

                        var scheduleCompletePercentModel = new ScheduleByConfigurationCompletePercentModel
                        {
                            ConfigurationId = parameters.ConfigurationId,
                            UserContext = configDependencies.CommonDependencies.UserContext as UserContext,
                            CompletedConfigurationId = parameters.CompletedConfigurationId ?? default(Guid),
                            Percent = parameters.CompletedPercent ?? default(int)
                        };

                        dataAccessDependencies.MigrationSchedulingRepository.Insert(new MigrationSchedulingEntry()
                        {
                            ConfigurationId = parameters.ConfigurationId,
                            ScheduleType = ScheduleType.ByConfigurationCompletePercent,
                            Data = scheduleCompletePercentModel.ToString()
                        });
                        break;
                }
                // This runs after the schedule entry has been stored, for every schedule type.
                var configuration = dataAccessDependencies.ConfigurationRepository.GetById(parameters.ConfigurationId);
                // The load balancer for this configuration is stopped once the schedule exists.
                // Cancelling a schedule starts it again for the whole project.
                serviceCaller.SendCommand(() => migrationServiceClient.StopLoadBalancer(configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId, configuration.ProjectId, parameters.ConfigurationId));

                var notification = PublishCustomerInfoNotification(NotificationMessage.Create("Project \"{0}\" has been scheduled.", configuration.Name), NotificationMessage.Create("Project \"{0}\" has been scheduled.", configuration.Name));

                NotifyConfigurationChanged(parameters.ConfigurationId);

                return CreateSuccessResponse(notification);
            }
            catch (ServiceCommunicationException ex)
            {
                logger.Error(ex, @"Cannot schedule migration because service could not been initialized.");
                this.Dependencies.AuditManager.AuditError("Cannot schedule migration.", ex);
                return CreateErrorResponse(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                logger.Error(ex, @"Cannot schedule migration.");
                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Cancels a scheduled migration for a specific configuration.
        /// </summary>
        /// <param name="configurationId">The ID of the configuration to cancel the scheduled migration for.</param>
        /// <returns>The result of the cancel schedule migration operation.</returns>
        [HttpPost, AuthorizeAction(AccessLevel.Admin)]
        public NotificationActionResult CancelScheduleMigration([FromBody][ConfigBinding(ColumnRole.Identifier)] Guid configurationId)
        {
            try
            {
                var configuration = dataAccessDependencies.ConfigurationRepository.GetById(configurationId);

                // The load balancer is restarted only when this configuration actually had a
                // schedule.
                var plVal = dataAccessDependencies.MigrationSchedulingRepository.Get(configurationId);
                if (plVal != null)
                {
                    serviceCaller.SendCommand(() => migrationServiceClient.StartLoadBalancer(configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId, configuration.ProjectId));
                }
                // Delete the schedule from the repository for the child configuration and related child configurations
                var scheduledMigrations = dataAccessDependencies.MigrationSchedulingRepository.Get(this.Dependencies.UserInfoProvider.CurrentUser.CustomerId, null, null);
                // This also removes schedules of other configurations that wait on this one to
                // complete, fully or by percent, so none of them keep pointing at a cancelled
                // project.
                var relatedScheduledMigrations = scheduledMigrations.FindAll(e => e.ConfigurationId == configurationId || Newtonsoft.Json.JsonConvert.DeserializeObject<ScheduleByConfigurationCompleteModel>(e.Data ?? "{}")?.CompletedConfigurationId == configurationId);
                // Each deletion is logged with the current customer ID.
                relatedScheduledMigrations.ForEach(e => DeleteScheduling(e.ConfigurationId, configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId));

                dataAccessDependencies.MigrationSchedulingRepository.Delete(configurationId);
                logger.Info(@"Removed scheduled migration for configurationId: {0}", configurationId);
                var notification = PublishCustomerInfoNotification(NotificationMessage.Create(@"Scheduled migration for project ""{0}"" has been canceled.", configuration.Name), NotificationMessage.Create(@"Scheduled migration for project ""{0}"" has been canceled.", configuration.Name));

                NotifyConfigurationChanged(configurationId);

                return CreateSuccessResponse(notification);
            }
            catch (Exception ex)
            {
                logger.Error(ex, @"Cannot cancel schedule migration.");
                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Retrieves the project configurations available for scheduling a migration.
        /// </summary>
        /// <param name="configurationId">The ID of the configuration to leave out of the result.</param>
        /// <returns>The response containing the projects with their configurations.</returns>
        [HttpPost, AuthorizeAction(AccessLevel.Admin)]
        public object GetProjectConfigurationsForScheduleMigration([FromBody][ConfigBinding(ColumnRole.Identifier)] Guid configurationId)
        {
            try
            {
                var result = new List<object>();
                var projects = dataAccessDependencies.ProjectRepository.GetProjectsByCustomerId(configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId);

                var configurations = dataAccessDependencies.ConfigurationRepository.GetConfigurationsByCustomer(configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId).ToList();
                var removeConfIndex = configurations.FindIndex(e => e.Id == configurationId);
                configurations.RemoveAt(removeConfIndex);

                // Projects are ordered by Domain, and their configurations by creation time.
                projects.OrderBy(e => e.Domain).ToList().ForEach(e =>
                {
                    var project = new
                    {
                        Id = e.Id,
                        Name = e.Name,
                        ConfigurationEntries =
                            configurations.Where(el => el.ProjectId == e.Id)
                                .OrderBy(el => el.CreatedOn)
                                .Select(el => new
                                {
                                    Id = el.Id,
                                    Name = el.Name
                                })
                                .ToList()
                    };
                    result.Add(project);
                });

                return base.CreateSuccessResponse(result);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Cannot get configurations for schedule migration.");
                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Gets the schedule information for a specific configuration.
        /// </summary>
        /// <param name="configurationId">The ID of the configuration to get the schedule information for.</param>
        /// <returns>The schedule information for the configuration.</returns>
        private ScheduleInfo GetScheduleInfo(Guid configurationId)
        {
            // Retrieve the schedule information for the configuration from the repository
            var entry = dataAccessDependencies.MigrationSchedulingRepository.Get(configurationId);
            // Call the GetScheduleInfo() method to generate and return the schedule information
            return GetScheduleInfo(entry);
        }
    }
}
