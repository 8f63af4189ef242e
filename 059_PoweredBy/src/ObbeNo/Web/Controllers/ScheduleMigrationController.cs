/*
 * Builds and checks what the migration scheduling screen needs. It fills a ScheduleMigrationModel
 * from the current configuration, the user summary and any stored schedule, and picks a localized
 * message from that model's license status and item count. It also asks the primary migration
 * service whether the configuration is in an active state and reads the volume-cap progress of a
 * project's license. The constructor checks and stores its collaborators, and the instance helpers
 * read them. GetScheduleMigrationModel is static and takes its collaborators as arguments instead.
 * ResetAdvancedFields writes a configuration entry back after copying its name into the parsed
 * configuration.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using MelveVia.Grpc.Clients.ExportInterface.Api.VolumeSizeValidatorApiClient;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Migration.Progress;
using mireza.Common;
using mireza.Common.Configs;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;
using CsvHelper;
using CsvHelper.Configuration;
using Grpc.Core;
using Newtonsoft.Json;
using NLog;
using NLog.Fluent;
using PoweredBy.Common;
using PoweredBy.Common.Migration;
using PoweredBy.Common.Models;
using PoweredBy.Common.Models.VolumeCap;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Domain.CoExistence;
using PoweredBy.Domain.Extensions;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Scheduling;
using PoweredBy.Domain.Notification;
using PoweredBy.Domain.Platforms;
using PoweredBy.Domain.Settings;
using PoweredBy.Domain.UsersExport;
using PoweredBy.Domain.VolumeSizeValidator;
using PoweredBy.Localization;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.Common;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Utils;
using RestSharp;
using MigrationConfiguration = mireza.Migration.Core.Configuration;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// The Authorize attribute requires an authenticated caller for every action, and shared
    /// configuration services reach the base controller through dependencies.CommonDependencies.
    /// </summary>
    [Authorize]
    public class ScheduleMigrationController : BaseConfigApiController
    {
        /// <summary>
        /// Each injected service except dependencies is checked for null and throws an
        /// ArgumentNullException that names it.
        /// </summary>
        public ScheduleMigrationController
        (
            IGrpcClientsFactory grpcClientsFactory,
            IConfigControllerDependencies dependencies,
            IUserManager userManager,
            IServiceCaller serviceCaller,
            IMigrationSchedulingRepository migrationSchedulingRepository,
            IVolumeCapRequester volumeCapRequester,
            IProjectRepository projectRepository,
            IOfficeCoExistenceUtils officeCoExistenceUtils,
            IOfficeCoExistenceRepository officeCoExistenceRepository,
            IConnectionConfigurationHelper connectionConfigurationHelper,
            IConfigurationRepository configurationRepository
        ) : base(dependencies.CommonDependencies)
        {
            // The factory is checked before use because only the primary migration client built
            // from it is kept, not the factory itself.
            if (grpcClientsFactory == null) throw new ArgumentNullException(nameof(grpcClientsFactory));
            _primaryMigrationService = grpcClientsFactory.BuildPrimaryMigrationServiceClient();
            _volumeCapRequester = volumeCapRequester ?? throw new ArgumentNullException(nameof(volumeCapRequester));
            _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            _serviceCaller = serviceCaller ?? throw new ArgumentNullException(nameof(serviceCaller));
            _migrationSchedulingRepository = migrationSchedulingRepository ?? throw new ArgumentNullException(nameof(migrationSchedulingRepository));
            // Built here rather than injected, and only after _userManager is assigned, so it
            // receives the checked instance.
            _validateConfiguration= new ValidateConfiguration(dependencies, _userManager);
            _officeCoExistenceUtils = officeCoExistenceUtils ?? throw new ArgumentNullException(nameof(officeCoExistenceUtils));
            _officeCoExistenceRepository = officeCoExistenceRepository ?? throw new ArgumentNullException(nameof(officeCoExistenceRepository));
            // Taken from the base controller's Dependencies, so it gets no null check of its own.
            _featuresConfiguration = Dependencies.FeaturesConfiguration;
            _connectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        }

        private readonly IUserManager _userManager;
        /// <summary>
        /// Created once per controller instance, and IsMigrationCompleted calls it through
        /// _serviceCaller.
        /// </summary>
        private readonly IPrimaryMigrationServiceClient _primaryMigrationService;
        private readonly IServiceCaller _serviceCaller;
        private readonly IMigrationSchedulingRepository _migrationSchedulingRepository;
        private readonly ValidateConfiguration _validateConfiguration;
        private readonly IVolumeCapRequester _volumeCapRequester;
        private readonly IProjectRepository _projectRepository;
        private readonly IOfficeCoExistenceUtils _officeCoExistenceUtils;
        private readonly IOfficeCoExistenceRepository _officeCoExistenceRepository;
        private readonly IFeaturesConfiguration _featuresConfiguration;
        private readonly IConnectionConfigurationHelper _connectionConfigurationHelper;
        private readonly IConfigurationRepository _configurationRepository;

        private static readonly Logger logger = LogManager.GetLogger(nameof(ScheduleMigrationController));

        /// <summary>
        /// If all licenses import and export users count equals 0, prevent from starting migration
        /// </summary>
        private string GetMessageBeforeStartMigration(ScheduleMigrationModel model)
        {
            // The checks run in order and the first match wins. For example, a Valid status with
            // ItemCount 0 gets STR_UsersCountEqual0, and any non-Valid status gets the checksum
            // message whatever the count.
            var valid = model.LicenseStatus == LicenseStatus.Valid;
            // Both platform enums are compared through their ToString names, and this branch also
            // needs a valid status and a positive item count.
            if (valid && model.ItemCount > 0 && model.PlatformExport.ToString() == "ImapV1" && model.PlatformImport.ToString() == "Google") // no members of these names in the engine enums
            {
                return _dependencies.LocalizationProvider.Get("STR_ErrorMigrationImapToGoogle0");
            }
            if (valid && model.ItemCount == 0)
            {
                return _dependencies.LocalizationProvider.Get("STR_UsersCountEqual0");
            }

            if (!valid)
            {
                // The localized format string receives the configuration id as its only argument,
                // so {0} becomes the configuration's Guid text.
                return String.Format(_dependencies.LocalizationProvider.Get("STR_ChecksumValidationFail"), model.ConfigurationId);
            }

            // Reached only with a Valid status, an ItemCount above zero and a platform pair other
            // than the one tested first.
            return _dependencies.LocalizationProvider.Get("STR_LicenseAgreementIsInvalid");
        }


        /// <summary>
        /// Asks the primary migration service for the configuration's process state through
        /// _serviceCaller, blocking on the task's Result. It returns true for Running, Paused,
        /// InPreview and SubscriptionRenewal, and false for every other state.
        /// </summary>
        private bool IsMigrationCompleted(Guid configurationId)
        {
            var retVal = false;
            try
            {
                var cont = _serviceCaller.SendMessage(
                    () => _primaryMigrationService.GetMigrationProcessState(configurationId.ToString()).Result);
                if (cont == MigrationProcessState.Running
                      || cont == MigrationProcessState.Paused
                      || cont == MigrationProcessState.InPreview
                      || cont == MigrationProcessState.SubscriptionRenewal)
                {
                    retVal = true;
                }
            }
            catch (ServiceCommunicationException ex)
            {
                // A ServiceCommunicationException is logged and the method returns false; no other
                // exception type is caught here, so those reach the caller.
                logger.Error(ex, "Error migration state call: GetMigrationState");
            }

            return retVal;
        }

        /// <summary>
        /// Static, so a caller can build the model without a controller by passing its own user
        /// manager, configuration provider, schedule repository and feature flags. The provider's
        /// current configuration is read once, and its platforms and date ranges are copied onto
        /// the model.
        /// </summary>
        public static ScheduleMigrationModel GetScheduleMigrationModel(IUserManager userManager, IConfigurationProvider configurationProvider, IMigrationSchedulingRepository repository, IFeaturesConfiguration featuresConfiguration, Guid configurationId)
        {
            var model = new ScheduleMigrationModel();
            var configuration = configurationProvider.Configuration;
            model.ItemCount = userManager.GetSummaryInfo(configurationId).MigrateCount;
            // Label text in a fixed English format; for example, an ItemCount of 12 gives "Users
            // (12)".
            model.CountMigrationItems = string.Format("Users ({0})", model.ItemCount);
            model.PlatformImport = configuration.MigrationPlatformImport;
            model.PlatformExport = configuration.MigrationPlatform;
            model.ConfigurationId = configurationId;

            // Display texts come from the platform enums' description attributes: Destination from
            // the import platform, Source from the export platform.
            model.Destination = PoweredBy.Common.Helpers.DescriptionAttr(configuration.MigrationPlatformImport);
            model.Source = PoweredBy.Common.Helpers.DescriptionAttr(configuration.MigrationPlatform);
            model.EmailDateFrom = configuration.EmailFromDate;
            model.EmailDateTo = configuration.EmailToDate;
            model.AppointmentsDateFrom = configuration.AppointmentsFromDate;
            model.AppointmentsDateTo = configuration.AppointmentsToDate;
            model.DocumentsDateFrom = configuration.DocumentsFromDate;
            model.DocumentsDateTo = configuration.DocumentsToDate;
            model.ChatMessagesDateTo = configuration.ChatMessagesToDate;
            model.ChatMessagesDateFrom = configuration.ChatMessagesFromDate;
            


            var sheduledEntry = repository.Get(configurationId);
            // IsScheduled only records that an entry exists for this configuration id; the entry's
            // schedule type is read below.
            model.IsScheduled = sheduledEntry != null;
            model.ShowCheckUsers = true;
            // Failed items are shown only when the retry feature is on and PlatformHelper supports
            // the export platform. ShowCheckUsers is set to true for every model.
            model.ShowFailedItems = featuresConfiguration.FeatureFailureItemsRetryEnabled && PlatformHelper.IsFailedItemPlatformSupported(configuration.MigrationPlatform);           
            if (sheduledEntry != null)
            {
                // The entry's Data is JSON whose shape depends on ScheduleType. Only the date-time
                // schedule copies a value, ScheduledOn, onto the model, and a schedule type with
                // no case leaves the model as it is.
                switch (sheduledEntry.ScheduleType)
                {
                    case ScheduleType.ScheduleTypesDateTime:
                        {
                            var scheduleByDateTimeModel = JsonConvert.DeserializeObject<ScheduleByDateTimeModel>(sheduledEntry.Data);
                            model.ScheduledOn = scheduleByDateTimeModel.ScheduleOn;
                            break;
                        }
                    case ScheduleType.ScheduleTypesConfigurationComplete:
                        {
                            var scheduleByConfigurationCompleteModel =
                                JsonConvert.DeserializeObject<ScheduleByConfigurationCompleteModel>(sheduledEntry.Data);

                            break;
                        }
                    case ScheduleType.ScheduleTypesConfigurationCompletePercent:
                        {
                            var scheduleByConfigurationPercentCompleteModel =
                                JsonConvert.DeserializeObject<ScheduleByConfigurationCompletePercentModel>(sheduledEntry.Data);
                            break;
                        }
                }
            }

            return model;
        }

        /// <summary>
        /// Returns an empty VolumeCapProgressModel unless the project's license has a key and the
        /// requester reports a cap with a positive CapSize. Any exception, including one raised by
        /// a missing project, is logged and also yields the empty model.
        /// </summary>
        private VolumeCapProgressModel GetVolumeCapModel(Guid projectId)
        {
            var result = new VolumeCapProgressModel();

            try
            {
                var project = _projectRepository.GetById(projectId);
                var projectDomain = project.Domain;
                var license = _projectRepository.GetLicense(projectId);
                var licenseKey = license?.LicenseKey;

                if (!string.IsNullOrEmpty(licenseKey))
                {
                    var response = _volumeCapRequester.GetVolumeState(
                        new VolumeCapRequestParameters(projectDomain, licenseKey, LicenseType.None), false);

                    // A CapSize of zero is treated as no cap, so the over-limit and percentage
                    // figures are never computed against an empty limit.
                    if (response.Capped && response.CapSize > 0)
                    {
                        result.Capped = response.Capped;
                        // IsOver is set once usage reaches the cap; for example, 10 GB used of a
                        // 10 GB cap counts as over.
                        result.IsOver = response.SizeDocuments >= response.CapSize;

                        var totalSizeFormatted = response.CapSize.GetFormattedBytes();

                        // Clamped so the progress value never exceeds 100: a reported 130 becomes
                        // 100, while values up to 100 pass through unchanged.
                        result.UsedPercentage = response.UsedPercentage > 100 ? 100 : response.UsedPercentage;
                        result.Message = VolumeCapMessages.VolumeCapProgressMessage(totalSizeFormatted, response.SizeDocuments.GetFormattedBytes());
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "GetVolumeCapModel Error");
            }

            return result;
        }

        /// <summary>
        /// Copies the entry's name into the parsed configuration before serializing it with the
        /// entry id, so the stored configuration text carries the same name as the entry. The
        /// update is recorded under the current user's id.
        /// </summary>
        private void ResetAdvancedFields(ConfigurationEntry entry, MigrationConfiguration existingConfiguration)
        {
            existingConfiguration.ConfigurationName = entry.Name;
            entry.Configuration = ConfigurationUtils.SerializeConfiguration(existingConfiguration, entry.Id);
            _configurationRepository.Update(entry, _dependencies.UserInfoProvider.CurrentUser.UserId);
        }
    }
}
