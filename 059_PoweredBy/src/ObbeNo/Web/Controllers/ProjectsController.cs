/*
 * Web API actions that manage a customer's migration projects and their configurations: creating
 * projects and configurations, renaming, copying, checking, deleting, uploading and downloading
 * them, plus a static helper that reports a project's domain volume cap. The write actions share
 * one shape. They validate against the repositories, and on a conflict they publish a warning
 * notification and return an error result. Otherwise they insert or update entries, then call
 * ProcessConfigurationById and queue a document and attachment size calculation through
 * serviceCaller. A configuration is stored as serialized text in ConfigurationEntry.Configuration;
 * it is deserialized, changed and reserialized with the entry's own id, and cached entries are
 * removed after renames and uploads. Many actions catch exceptions, log and audit them, and return
 * a generic server error result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using PoweredBy.Common.Models.VolumeCap;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.VolumeSizeValidator;
using PoweredBy.Web.Common;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Models.Projects;
using PoweredBy.Web.Utils;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// API controller responsible for managing projects and their configurations.
    /// </summary>
    public partial class ProjectsController : BaseApiController
    {
        /// <summary>
        /// This function uses volume cap requester to get domain volume state for given project
        /// it can be internal so it is unit-testable
        /// it can be public static cause it is a staic call
        /// </summary>
        /// <param name="projectId">Project id.</param>
        /// <param name="projectRepository">Customer Project Repository.</param>
        /// <param name="volumeCapRequester">VolumeCapRequster.</param>
        /// <returns>Returns domain level volume info for given project.</returns>
        public static VolumeCapModel GetDomainVolumeCapInternal(Guid projectId, IProjectRepository projectRepository,
            IVolumeCapRequester volumeCapRequester)
        {
            VolumeCapState projectState;
            // The returned model starts empty and is filled only when a license key exists and the
            // reported state is capped. Callers therefore get a default VolumeCapModel for
            // unlicensed, uncapped or failing projects, never null.
            var volumeCap = new VolumeCapModel();

            try
            {
                // If no project is returned, reading Domain throws. The catch below logs that
                // failure, so the empty model is still returned.
                var domainName = projectRepository.GetById(projectId).Domain;
                // The null-conditional turns a missing license into a null key, and the string
                // check below then skips the volume lookup entirely.
                var key = projectRepository.GetLicense(projectId)?.LicenseKey;
                if (!string.IsNullOrEmpty(key))
                {
                    // Every lookup is made as a Standard license, whatever license the project
                    // holds, using the project's domain and key.
                    projectState = volumeCapRequester.GetVolumeState(
                        new VolumeCapRequestParameters(domainName, key, LicenseType.Standard), true);
                    if (projectState.Capped)
                    {
                        volumeCap.UsedPercentage = projectState.UsedPercentage;
                        // Both Exceeded and ExceededByClaims count as over the cap; any other
                        // status is treated as still within it.
                        volumeCap.IsOver = projectState.Status == VolumeCapStatus.Exceeded ||
                                           projectState.Status == VolumeCapStatus.ExceededByClaims;
                        volumeCap.Capped = projectState.Capped;

                        // The cap size is formatted once and is used by both the exceeded message
                        // and the remaining-space message.
                        var capSize = StringUtil.GetFormattedBytes(projectState.CapSize);
                        if (volumeCap.IsOver)
                        {
                            volumeCap.Message = VolumeCapMessages.VolumeExceededMessage(capSize, false);
                        }
                        else
                        {
                            // Remaining space is CapSize minus SizeDocuments, in bytes, before
                            // formatting. For example, a cap of 10,737,418,240 with 4,294,967,296
                            // used leaves 6,442,450,944 to be formatted for the message.
                            var remainingSize = StringUtil.GetFormattedBytes(
                                projectState.CapSize - projectState.SizeDocuments);
                            volumeCap.Message =
                                VolumeCapMessages.DomainVolumeRemainingStateMessage(remainingSize, capSize);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from the repositories or the requester, is only logged here, so
                // this static helper never throws to its caller.
                logger.Error(ex,
                    "Error occured when trying to get domain volume cap info for project");
            }

            return volumeCap;
        }

        /// <summary>
        /// Builds one ProjectTypeModel per ProjectConfigurationType value, in ascending order of
        /// the values' integer values, through CreateProjectTypeModel.
        /// </summary>
        private List<ProjectTypeModel> GetProjectTypeModels()
        {
            return Enum.GetValues(typeof(ProjectConfigurationType))
                .Cast<ProjectConfigurationType>()
                .ToList()
                .OrderBy(e => (int) e)
                .Select(CreateProjectTypeModel)
                .ToList();
        }

        /// <summary>
        /// Adds the project.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>the result of the action</returns>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Customer)]
        [AuditAction("Audit_Add_Project_Action")]
        public NotificationActionResult<AddProjectModel> AddProject([FromBody] NewProjectModel data)
        {
            // The lowercased domain is only used for the duplicate check. That check already
            // ignores case, and the stored domain is lowercased again when the entry is built.
            var domain = data.DomainName.ToLower();
            // The current user's customer id becomes the owner of the new project.
            var ownerId = configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId;

            // Domains are compared ignoring case; all projects are loaded to do this in memory.
            if (dataAccessDependencies.ProjectRepository.GetAll().ToList().Exists(x =>
            {
                // For example, a request for "Contoso.com" matches a stored "contoso.com" and is
                // rejected. The check covers every project GetAll returns and does not filter by
                // ownerId.
                if (string.Equals(domain, x.Domain, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                return false;
            }))
            {
                // On a duplicate, nothing is inserted. A warning notification is published and
                // returned to the caller.
                var messages = PublishUserWarningNotification(
                    NotificationMessage.Create("Unable to process data."),
                    NotificationMessage.Create("Project with domain {0} already exists.", data.DomainName)
                );

                // This result is built directly with a new Status rather than through
                // CreateErrorResponse like the other rejections in this controller.
                return new NotificationActionResult<AddProjectModel>(messages, Dependencies.LocalizationProvider)
                {
                    Status = new Status(),
                };
            }

            try
            {
                // The new project gets a fresh id, the current customer as owner, the lowercased
                // domain, and the current user and local time as creator and creation time.
                var project = new ProjectEntry()
                {
                    Id = Guid.NewGuid(),
                    CustomerId = ownerId,
                    Domain = data.DomainName.ToLower(),
                    CreatedBy = configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserId,
                    CreatedOn = DateTime.Now
                };
                // The project is inserted first because the configuration entry below references
                // its Id. Nothing in the catch below removes this row if a later step throws.
                dataAccessDependencies.ProjectRepository.Insert(project);

                var configuration = new Configuration();

                // The fresh Configuration is set up for the project's lowercased domain and the
                // requested destination platform before it is serialized.
                ConfigureMigrationTarget(configuration, project.Domain, data.DestinationPlatform);

                // The id is generated before serialization so that the serialized configuration
                // and its entry share the same Guid.
                var configGuid = Guid.NewGuid();
                // No name check is made here, since a project created a moment ago has no
                // configurations yet. The entry's name comes from the request, and its description
                // is empty.
                var configModel = new ConfigurationEntry
                {
                    Id = configGuid,
                    Configuration = ConfigurationUtils.SerializeConfiguration(configuration, configGuid),
                    Description = string.Empty,
                    Name = data.ConfigurationName,
                    ProjectId = project.Id,
                };

                // The insert is attributed to the current user's id.
                dataAccessDependencies.ConfigurationRepository.Insert(
                    configModel, configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserId);

                // Processing runs only after the insert, because it looks the configuration up by
                // its id.
                ProcessConfigurationById(configModel.Id);

                // The document and attachment size calculation is handed to
                // serviceCaller.SendCommand, with the new configuration id captured by the lambda.
                serviceCaller.SendCommand(() => SetDocumentsAttachmentsSizeSafe(configModel.Id));

                // The response carries both new ids, so the client can open the project and its
                // first configuration.
                var model = CreateSuccessResponse(new AddProjectModel()
                {
                    ProjectId = project.Id,
                    ConfigurationId = configModel.Id
                });
                return model;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError(
                    "Error occured when trying to add project information.", ex);

                // Failures after the duplicate check only produce the generic server error keys,
                // after the exception has been logged and audited.
                return CreateErrorResponse<AddProjectModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Renames the configuration.
        /// </summary>
        /// <param name="data">The project information.</param>
        /// <returns>the result of the action</returns>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Configuration)]
        [AuditAction("Audit_Rename_Configuration_Action")]
        public NotificationActionResult<Guid> RenameConfiguration(
            [FromBody][ConfigBinding(ColumnRole.Full)] CopyConfigurationModel data)
        {
            try
            {
                // The new name and phase are read up front because they are used in the uniqueness
                // check, the saved configuration and the success message.
                var newName = data.ConfigurationName;

                var migrationPhase = data.MigrationPhase;

                // get the original
                var configEntry = this.dataAccessDependencies.ConfigurationRepository.GetById(data.ConfigurationId);
                // A missing configuration is raised as an exception. The catch below turns it into
                // the generic server error, not a warning.
                if (configEntry == null)
                {
                    throw new InvalidOperationException($"Unable to rename configuration ID '{data.ConfigurationId}'.");
                }

                // update the configuration instance for the configuration
                var configurationInstance = ConfigurationUtils.DeserializeConfiguration(
                    configEntry.Configuration, configEntry.Id, true);

                // you cannot rename a configuration that has the same name as another configuration under the same project.
                if (ProjectHasConfigurationNamed(configEntry.ProjectId, newName) && newName != configEntry.Name)
                {
                    // The second condition lets a configuration keep its own name. Submitting
                    // "Wave1" for a configuration already named "Wave1" passes the check and only
                    // updates the migration phase.
                    var warning = PublishUserWarningNotification(
                        NotificationMessage.Create("Unable to rename configuration."),
                        NotificationMessage.Create("Configuration name '{0}' is already in use.", newName));

                    return CreateErrorResponse<Guid>(warning);
                }

                // The name lives on the entry, while the migration phase lives inside the
                // serialized configuration. Both must be set before saving.
                configEntry.Name = newName;

                configurationInstance.MigrationPhase = data.MigrationPhase;

                // serialize it
                configEntry.Configuration = ConfigurationUtils.SerializeConfiguration(
                    configurationInstance, configEntry.Id);

                // The entry, now carrying the reserialized configuration, is persisted through
                // SaveConfigurationWithName.
                SaveConfigurationWithName(configEntry, false);

                // The info notification reports both the new name and the new phase.
                var notifs = PublishCustomerInfoNotification(
                        NotificationMessage.Create("Configuration renamed."),
                        NotificationMessage.Create(
                            "Configuration was renamed to '{0}' and migration phase set to {1}", newName, migrationPhase));

                // If caching, we need to refresh the next time we got the configurtion.
                // We can clear the cached entry here.
                this.NotifyConfigurationChanged(data.ConfigurationId);

                // The cached configuration is removed after the change notification, so the next
                // request reloads it with the new name and phase.
                cacheProvider.Remove(ConfigurationContextFilter.ConfigurationCacheKey(data.ConfigurationId));

                // The configuration id from the request is echoed back with the notification.
                return CreateSuccessResponse(data.ConfigurationId, notifs);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError(
                    "Error occured when trying to rename project configuration.", ex);

                return CreateErrorResponse<Guid>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Renames the project.
        /// </summary>
        /// <param name="data">The project information.</param>
        /// <returns>the result of the action</returns>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Customer)]
        [AuditAction("Audit_Rename_Configuration_Action")]
        public NotificationActionResult<Guid> RenameProject([FromBody]
            [ConfigBinding(ColumnRole.Full)]
            RenameProjectModel data)
        {
            try
            {
                // A missing project raises an exception, which the catch below turns into the
                // generic server error.
                var project = dataAccessDependencies.ProjectRepository.GetById(data.ProjectId);
                if (project == null)
                {
                    throw new InvalidOperationException($"Unable to rename project ID '{data.ProjectId}'.");
                }

                // check home many domains it in use
                if (DomainExistsForCustomer(data.Name))
                {
                    // The requested name is checked as a domain through DomainExistsForCustomer.
                    // If it is already in use, a warning is returned and the project is left
                    // unchanged.
                    var warning = PublishUserWarningNotification(
                        NotificationMessage.Create("Unable to rename project."),
                        NotificationMessage.Create("Configurations with project name '{0}' are registered in system", data.Name));

                    return CreateErrorResponse<Guid>(warning);
                }

                // A project's name and domain are the same field here. The new name is written to
                // Domain as given, without the lowercasing that AddProject applies.
                project.Domain = data.Name;
                dataAccessDependencies.ProjectRepository.Update(project);

                var notifs = PublishCustomerInfoNotification(
                    NotificationMessage.Create("Project renamed."),
                    NotificationMessage.Create("Project was renamed to '{0}'.", data.Name));

                // Connected browsers are told about the rename only after the update has been
                // saved.
                webEventsToBrowser.OnProjectRenamed(data.Name);
                return CreateSuccessResponse(data.ProjectId, notifs);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError(
                    "Error occured when trying to rename project configuration.", ex);

                return CreateErrorResponse<Guid>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Adds the configuration.
        /// </summary>
        /// <param name="data">The new configuration and the project it belongs to.</param>
        /// <returns>
        /// the result of the action
        /// </returns>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Project)]
        [AuditAction("Audit_Add_Configuration_Action")]
        public NotificationActionResult<Guid> AddConfiguration(
            [FromBody][ConfigBinding(ColumnRole.Full)] NewConfigurationModel data)
        {
            try
            {
                // Unlike the rename and copy actions, a missing project here produces a user
                // warning instead of an exception.
                var projectEntry = dataAccessDependencies.ProjectRepository.GetById(data.ProjectId);
                if (projectEntry == null)
                {
                    var warning = PublishUserWarningNotification(
                        NotificationMessage.Create("Unable to add new configuration."),
                        NotificationMessage.Create("Project ID '{0}' was not found.", data.ProjectId));

                    return CreateErrorResponse<Guid>(warning);
                }

                // Configuration names must be unique within a project. A clash is reported as a
                // warning before anything is created.
                if (ProjectHasConfigurationNamed(data.ProjectId, data.ConfigurationName))
                {
                    var warning = PublishUserWarningNotification(
                        NotificationMessage.Create("Unable to add new configuration."),
                        NotificationMessage.Create("Configuration name '{0}' is already in use.", data.ConfigurationName));

                    return CreateErrorResponse<Guid>(warning);
                }

                var configuration = new Configuration();

                // need the domain name in the new project
                ConfigureMigrationTarget(configuration, projectEntry.Domain, data.DestinationPlatform);
                // The name and phase are written into the serialized configuration itself, as well
                // as the entry's Name below.
                configuration.ConfigurationName = data.ConfigurationName;
                configuration.MigrationPhase = data.MigrationPhase;

                // From here the flow matches AddProject: a shared Guid for the entry and its
                // serialized configuration, an insert, processing, and a queued size calculation.
                var configGuid = Guid.NewGuid();
                var configModel = new ConfigurationEntry
                {
                    Id = configGuid,
                    Configuration = ConfigurationUtils.SerializeConfiguration(configuration, configGuid),
                    Description = string.Empty,
                    Name = data.ConfigurationName,
                    ProjectId = projectEntry.Id,
                };
                dataAccessDependencies.ConfigurationRepository.Insert(
                    configModel, configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserId);

                ProcessConfigurationById(configModel.Id);

                this.serviceCaller.SendCommand(() => SetDocumentsAttachmentsSizeSafe(configModel.Id));

                // Only the new configuration's id is returned; the project id is already known to
                // the caller.
                return CreateSuccessResponse(configModel.Id);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError(
                    "Error occured when trying to add a project configuration.", ex);

                // Any exception after the checks gives the generic server error, after logging and
                // auditing.
                return CreateErrorResponse<Guid>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Copies the configuration project.
        /// </summary>
        /// <param name="data">The original configuration to copy and the name of the copy.</param>
        /// <returns>
        /// the result of the action
        /// </returns>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Configuration)]
        [AuditAction("Audit_Copy_Configuration_Action")]
        public NotificationActionResult<Guid> CopyConfigurationProject(
            [FromBody][ConfigBinding(ColumnRole.Full)] CopyConfigurationModel data)
        {
            try
            {
                // A missing original configuration is raised as an exception and becomes the
                // generic server error below.
                var originalConfEntry = dataAccessDependencies.ConfigurationRepository.GetById(data.ConfigurationId);
                if (originalConfEntry == null)
                {
                    throw new InvalidOperationException("Configuration was not found.");
                }

                // The copy's name is checked against the original's project, because that is where
                // the copy is created.
                if (ProjectHasConfigurationNamed(originalConfEntry.ProjectId, data.ConfigurationName))
                {
                    var warning = PublishUserWarningNotification(
                        NotificationMessage.Create("Unable to copy configuration."),
                        NotificationMessage.Create("Configuration name '{0}' is already in use.", data.ConfigurationName));

                    return CreateErrorResponse<Guid>(warning);
                }

                // this is a deep copy operation
                var configObj = ConfigurationUtils.DeserializeConfiguration(originalConfEntry.Configuration,
                    data.ConfigurationId, true);

                // The copy's ExchangeWsDomainName is overwritten with its GMailDomain value.
                configObj.ExchangeWsDomainName = configObj.GMailDomain;

                // Whatever the original used, the copy is pointed at this application's own
                // connection string and database provider, with hybrid database and multi-server
                // migration switched on.
                configObj.SqlConnectionString = Dependencies.ConnectionFactory.ConnectionString;
                configObj.DatabaseProvider = Dependencies.ConnectionFactory.DatabaseProvider;
                configObj.UseHybridDb = true;
                configObj.MultiServerMigration = true;

                var configGuid = Guid.NewGuid();
                // The copy gets a new Guid, and its serialized configuration is reserialized under
                // that id. Description and ParentId are taken from the original, so the copy sits
                // under the same parent.
                var configModel = new ConfigurationEntry
                {
                    Id = configGuid,
                    Configuration = ConfigurationUtils.SerializeConfiguration(configObj, configGuid),
                    Description = originalConfEntry.Description,
                    Name = data.ConfigurationName,
                    ProjectId = originalConfEntry.ProjectId,

                    ParentId = originalConfEntry.ParentId
                };

                // create a new configuration under the same project.
                dataAccessDependencies.ConfigurationRepository.Insert(
                    configModel, configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserId);

                // copy all the configuration image files
                foreach (var configFile in dataAccessDependencies.ConfigurationFileRepository.GetConfigurationFiles(
                    originalConfEntry.Id))
                {
                    // Each file of the original is inserted again under the new configuration id,
                    // with the same name and data, and attributed to the current user.
                    dataAccessDependencies.ConfigurationFileRepository.Insert(
                        new ConfigurationFile
                        {
                            ConfigurationId = configModel.Id,
                            Data = configFile.Data,
                            Name = configFile.Name
                        }, configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserId, true);
                }

                // Processing and the size calculation run only after the entry and all its files
                // exist.
                ProcessConfigurationById(configModel.Id);

                this.serviceCaller.SendCommand(() => SetDocumentsAttachmentsSizeSafe(configModel.Id));

                var model = CreateSuccessResponse(configModel.Id);
                return model;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError(
                    "Error occured when trying to copy a project configuration.", ex);

                return CreateErrorResponse<Guid>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Determines whether this instance can delete the configuration identified by configurationId.
        /// </summary>
        /// <param name="configurationId">The configuration id.</param>
        /// <returns>result of action</returns>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Configuration)]
        [AuditAction("Audit_Delete_Configuration_Action")]
        public NotificationActionResult<bool> CheckConfigurationState(
            [FromBody][ConfigBinding(ColumnRole.MigrateOnly)] Guid configurationId)
        {
            // The entry is loaded only for its name, which is used in the in-use message.
            var config = dataAccessDependencies.ConfigurationRepository.GetById(configurationId);

            // The call succeeds either way. The boolean tells the client whether deletion may go
            // ahead: false when a migration is active, otherwise true.
            if (HasRunningMigrations(configurationId))
            {
                var notification = PublishCustomerInfoNotification(
                    NotificationMessage.Create("Unable to delete configuration record."),
                    NotificationMessage.Create("Configuration '{0}' is currently in use.", config.Name));

                return CreateSuccessResponse(false, notification);
            }

            return CreateSuccessResponse(true);
        }

        /// <summary>
        /// Collects the configuration together with its parent and children as returned by the
        /// repository, and asks the service for their migration states. Any state other than
        /// NotFound or Completed, such as Running, counts as active, and an empty result gives
        /// false.
        /// </summary>
        private bool HasRunningMigrations(Guid configurationId)
        {
            var configurations =
                dataAccessDependencies.ConfigurationRepository.GetParentConfigurationWithChilds(configurationId);

            return serviceCaller.SendMessage(() => ApplyProjectMultipleConfigs(configurations))
                .Any(item =>
                    item.Value != MigrationProcessState.NotFound
                    && item.Value != MigrationProcessState.Completed);
        }

        /// <summary>
        /// Gets the current project.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Project)]
        public ActionResult<ProjectModel> GetCurrentProject()
        {
            try
            {
                // The project is taken from the current user's configuration context, not from a
                // request parameter.
                var projectId = configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.ConfigurationInfo.ProjectId;

                // The lookup filters the projects returned by GetAll.
                var project = this.dataAccessDependencies.ProjectRepository.GetAll()
                    .Where(p => p.Id == projectId).FirstOrDefault();
                // If no project matches, the action still succeeds, with a null model.
                ProjectModel model = null;

                if (project != null)
                {
                    model = new ProjectModel
                    {
                        Id = project.Id,
                        HasFullDomainStats = project.HasFullDomainStats,
                        IsArchived = project.IsArchived,
                    };
                }

                var resultModel = CreateSuccessResponse(model);
                return resultModel;
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                // Errors are logged only, not audited, before the generic error is returned.
                return CreateErrorResponse<ProjectModel>(ServerErrorTitleKey,ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Deletes the specified configuration record.
        /// </summary>
        /// <param name="parameters">Delete configuration parameters.</param>
        /// <returns>
        /// true on success
        /// </returns>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Configuration)]
        [AuditAction("Audit_Delete_Configuration_Action")]
        public async Task<NotificationActionResult<bool>> DeleteConfiguration(
            [FromBody][ConfigBinding(ColumnRole.Full)]
            DeleteConfigurationParameters parameters)
        {
            // All messages are built before anything is deleted, because the name has to be read
            // while the entry still exists. A missing entry leaves the name null in both messages.
            var titleMessage = NotificationMessage.Create("Configuration deletion is finished.");
            var successMessage = NotificationMessage.Create("Configuration '{0}' has been deleted.", dataAccessDependencies.ConfigurationRepository.GetById(parameters.ConfigurationId)?.Name);
            var failureMessage = NotificationMessage.Create("Unable to remove configuration '{0}'", dataAccessDependencies.ConfigurationRepository.GetById(parameters.ConfigurationId)?.Name);

            // get all configs on project belonging to current userok.
            var configEntities = dataAccessDependencies.ConfigurationRepository.GetAll().ToList();

            var notifMessages = new List<NotificationMessage>();
            var customerId = configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId;

            // At most the entries with the requested id are visited. If none exists, no messages
            // are collected and the success notification is sent.
            foreach (var config in configEntities.Where(config => config.Id == parameters.ConfigurationId))
            {
                // verify no migration is running on this config (the primary service's state of it);
                // the repository delete then removes its histories, items and child configurations.
                if (migrationServiceClient.GetOverallMigrationStatus(customerId, config.Id) == MigrationProcessState.Running)
                {
                    // Only a Running state blocks deletion here, a narrower test than
                    // HasRunningMigrations. The entry is skipped and the reason is recorded.
                    notifMessages.Add(NotificationMessage.Create("Configuration '{0}' cannot be deleted, migration is currently in progress.", config.Name));
                    continue;
                }

                // Every message returned by DeleteConfigEntity is treated below as a failure.
                notifMessages.AddRange(DeleteConfigEntity(config, param: parameters));
            }

            var publishMessages = new List<INotification>();
            if (notifMessages.Any())
            {
                // Only the first collected message is shown, under the failure title. For two
                // blocked entries, the second reason is dropped.
                var notificationResult = PublishUserWarningNotification(
                    failureMessage,
                    notifMessages[0]);

                // A publish call may return null, so only non-null notifications are passed on.
                if (notificationResult != null)
                {
                    publishMessages.Add(notificationResult);
                }
            }
            else
            {
                var notificationResult = PublishCustomerInfoNotification(
                    titleMessage,
                    successMessage);

                if (notificationResult != null)
                {
                    publishMessages.Add(notificationResult);
                }
            }

            // The action always reports success with true. The real outcome is carried by the
            // attached notification, if there is one.
            return CreateSuccessResponse(true, publishMessages.FirstOrDefault());
        }

        /// <summary>
        /// Uploads a configuration.
        /// </summary>
        /// <param name="data">The configuration.</param>
        /// <returns>
        /// result of the action
        /// </returns>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Customer)]
        [AuditAction("Audit_Upload_Configuration_Action")]
        public NotificationActionResult<UploadConfigurationResultModel> UploadConfiguration(
            [FromBody] UploadConfigurationModel data)
        {
            try
            {
                INotification notification;
                // The work is delegated to UploadConfiguration2 for the current customer, which
                // hands back its notification through the out parameter.
                var result = UploadConfiguration2(data, configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId, out notification, false);

                // The notification is published whether the upload succeeded or not.
                if (notification != null)
                {
                    notification.Publish();
                }

                if (result.Success)
                {
                    // If caching, we need to refresh the next time we got the configurtion.
                    // We can clear the cached entry here.
                    cacheProvider.Remove(ConfigurationContextFilter.ProjectCacheKey(result.Value.ProjectId));
                }

                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError(
                    "Error occured when trying to upload a project configuration.", ex);

                return CreateErrorResponse<UploadConfigurationResultModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Gets the configuration information.
        /// </summary>
        /// <returns>
        /// the result of the action
        /// </returns>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Customer)]
        public ActionResult<ConfigInfoModel> GetConfigInfo()
        {
            // The configuration id comes from the current user's context. GetConfigInfoById takes
            // it explicitly, and both share GetConfigInfoInternal.
            var configurationId = configDependencies.CommonDependencies.UserInfoProvider.ConfigurationId;

            return GetConfigInfoInternal(configurationId);
        }

        /// <summary>
        /// Gets the configuration information.
        /// </summary>
        /// <returns>
        /// the result of the action
        /// </returns>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Configuration)]
        public ActionResult<ConfigInfoModel> GetConfigInfoById(
            [ConfigBinding(ColumnRole.MigrateOnly)] Guid configurationId)
        {
            return GetConfigInfoInternal(configurationId);
        }

        /// <summary>
        /// Downloads the configuration.
        /// </summary>
        /// <param name="configurationId">The configuration id.</param>
        /// <returns>
        /// result of the action
        /// </returns>
        [HttpGet]
        [Marker]
        [AuthorizeAction(AccessLevel.Configuration)]
        public HttpResponseMessage DownloadConfiguration(
            [ConfigBinding(ColumnRole.MigrateOnly)] Guid configurationId)
        {
            var response = new HttpResponseMessage();
            try
            {
                // The stream is handed to StreamContent, which disposes it together with the
                // response.
                var stream = OpenConfigurationStream(configurationId);

                response.Content = new StreamContent(stream);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                // The download name embeds the configuration id, so downloads of different
                // configurations get distinct names.
                response.Content.Headers.ContentDisposition.FileName = $"PRILEDORConfig_{configurationId.ToString()}.json";
                response.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError(
                    "Exception on downloading project configuration", ex);

                // Any failure gives a 500 response with a plain text body, after logging and
                // auditing.
                response.Content = new StringContent("Cannot download configuration");
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            return response;
        }

        /// <summary>
        /// Downloads the configuration.
        /// </summary>
        /// <param name="configurationId">The configuration id.</param>
        /// <returns>
        /// A zip file with config and folder or file list inside
        /// </returns>
        [HttpGet]
        [Marker]
        [AuthorizeAction(AccessLevel.Configuration)]
        public HttpResponseMessage DownloadConfigurationWithUsers(
            [ConfigBinding(ColumnRole.MigrateOnly)] Guid configurationId)
        {
            var response = new HttpResponseMessage();
            try
            {
                // The configuration is loaded once and reused for the file names, the
                // configuration stream and the user export.
                var mainConfigurtion = LoadConfiguration(configurationId);

                // The zip name prefers the configuration's name and falls back to the id string.
                // "Wave 1", for example, is sanitized and then prefixed to ProjectUsers.csv and
                // ProjectPackage.zip.
                var filename = mainConfigurtion?.ConfigurationName ?? configurationId.ToString();
                filename = filename ?? string.Empty;

                var safeFilename = SafeFileUtils.EnsureSafeFileName(filename);

                // If either stream is null or not a MemoryStream, no content is set. The response
                // keeps the defaults of a new HttpResponseMessage: status 200 and no body.
                var configurtionStream =
                    OpenConfigurationStream(mainConfigurtion) as MemoryStream;
                if (configurtionStream != null)
                {
                    var userData = UserManager.ExportToFile(mainConfigurtion, configurationId) as MemoryStream;

                    if (userData != null)
                    {
                        // The zip buffer is not disposed here because the response content takes
                        // ownership of it.
                        var zipStream = new MemoryStream();
                        using (var zipOutputStream = new ZipOutputStream(zipStream))
                        {
                            // With IsStreamOwner false, disposing the ZipOutputStream finishes the
                            // archive but leaves zipStream open for the response.
                            zipOutputStream.IsStreamOwner = false;
                            // Level 9 is SharpZipLib's highest compression level.
                            zipOutputStream.SetLevel(9);

                            // The first entry holds the configuration under the name from
                            // BuildExportFileName, or an empty name if that returns null. Its
                            // stream is copied as OpenConfigurationStream positioned it.
                            zipOutputStream.PutNextEntry(new ZipEntry(BuildExportFileName(configurationId, mainConfigurtion) ?? string.Empty));
                            configurtionStream.CopyTo(zipOutputStream);

                            zipOutputStream.PutNextEntry(new ZipEntry($"{safeFilename}ProjectUsers.csv"));
                            // The user export is rewound first, so the whole CSV is copied no
                            // matter where the writer left the position.
                            userData.Seek(0, SeekOrigin.Begin);
                            userData.CopyTo(zipOutputStream);
                        }

                        // The buffer is rewound after the archive is closed, so the response
                        // streams the complete zip from its start.
                        zipStream.Seek(0, SeekOrigin.Begin);

                        response.Content = new StreamContent(zipStream);
                        response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                        {
                            FileName = $"{safeFilename}ProjectPackage.zip"
                        }; 
                        response.StatusCode = HttpStatusCode.OK;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError(
                    "Exception on downloading project configuration", ex);

                response.Content = new StringContent("Cannot download configuration");
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            return response;
        }
    }
}
