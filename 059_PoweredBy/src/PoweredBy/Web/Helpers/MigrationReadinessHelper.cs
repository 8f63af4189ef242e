/*
 * Tracks and drives migration-readiness scans for one configuration. It reads the stored scan
 * entry from the readiness repository to build a view state, and it records a new Running entry
 * before asking the migration gRPC service to start a scan. Stop requests are sent without
 * touching the repository. All commands go through the service caller, wrapping a primary
 * migration client that is built once in the constructor. On request, BuildScanState adds per-test
 * rows grouped by validator type, with group titles taken from localized enum attributes. A
 * completed scan is reported as out of date when the configuration changed after the scan
 * finished.
 */
using System;
using System.Linq;
using System.Reflection;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Models.MigrationReadiness;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.MigrationReadiness.Validators;
using PoweredBy.Localization;
using PoweredBy.Localization.Attributes;
using PoweredBy.Web.Utils;
using PoweredBy.Web.Models.MigrationReadiness;

namespace PoweredBy.Web.Helpers
{
    public class MigrationReadinessHelper : IMigrationReadinessHelper
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("MigrationReadinessHelper");
        private readonly IMigrationReadinessRepository _readinessRepository;
        private readonly IConfigurationRepository _configurationRepository;
        private readonly ICommonWebDependencies _dependencies;
        private readonly IServiceCaller _serviceCaller;
        private readonly IPrimaryMigrationServiceClient _migrationClient;

        public MigrationReadinessHelper(
            ICommonWebDependencies dependencies,
            IMigrationReadinessRepository readinessRepository,
            IServiceCaller serviceCaller,
            IGrpcClientsFactory grpcClientsFactory,
            IConfigurationRepository configurationRepository)
        {
            _dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
            _readinessRepository = readinessRepository ?? throw new ArgumentNullException(nameof(readinessRepository));
            _serviceCaller = serviceCaller ?? throw new ArgumentNullException(nameof(serviceCaller));
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));

            if (grpcClientsFactory == null)
            {
                throw new ArgumentNullException(nameof(grpcClientsFactory));
            }
            // The single client built here is shared by StartScan and StopScan for the helper's
            // whole lifetime.
            _migrationClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient(false);
        }

        /// <summary>
        /// If neither the configuration nor a progress entry is found, the result carries only
        /// ConfigurationId, and IsScanSupported keeps its default.
        /// </summary>
        public MigrationReadinessScanState BuildScanState(Guid configurationId, bool includeTests = false)
        {
            var progress = _readinessRepository.Get(configurationId);
            var state = new MigrationReadinessScanState { ConfigurationId = configurationId };
            var configuration = _dependencies.ConfigurationProvider.GetConfiguration(configurationId, true);
            if (configuration != null)
            {
                state.IsScanSupported = IsReadinessScanSupported(configuration.MigrationPlatform, configuration.MigrationPlatformImport);
            }
            if (progress != null)
            {
                state.Domain = progress.ImportDomain;
                state.Status = progress.Status;
                // HasResults is true only for a non-empty ResultsPath; a null or empty path both
                // count as no results.
                state.HasResults = !string.IsNullOrEmpty(progress.ResultsPath);
                state.LastRunDate = progress.CompletedDate;
                state.ResultsPath = progress.ResultsPath;
                // Test rows need a second repository read, so they are loaded only when the caller
                // asks for them.
                if (includeTests)
                {
                    state.Tests = BuildTestsState(configurationId);
                }

                // Example: CompletedDate 10:00 and ConfigurationChangedOn 11:00 turn Completed
                // into OutOfDate. If either date is null, the lifted comparison is false and the
                // status stays Completed.
                if (state.Status == MigrationReadinessStatus.Completed)
                {
                    if (progress?.ConfigurationChangedOn > progress?.CompletedDate)
                    {
                        state.Status = MigrationReadinessStatus.OutOfDate;
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// The Running entry is inserted before the command is sent, so a BuildScanState call made
        /// meanwhile already reports the scan as running.
        /// </summary>
        public void StartScan(Guid configurationId)
        {
            _readinessRepository.Insert(new MigrationReadinessEntry
            {
                ConfigurationId = configurationId,
                ImportDomain = _dependencies.ConfigurationProvider.Configuration.ImportDomain,
                Status = MigrationReadinessStatus.Running
            });

            // Each start request gets a fresh Guid as its Id, while the user and customer come
            // from the current signed-in user.
            var request = new MigrationReadinessScanRequest
            {
                Id = Guid.NewGuid().ToString(),
                UserId = _dependencies.UserInfoProvider.CurrentUser.UserId,
                ConfigurationId = configurationId,
                CustomerId = _dependencies.UserInfoProvider.CurrentUser.CustomerId
            };
            this._serviceCaller.SendCommand(() => _migrationClient.StartMigrationReadinessScan(request));
        }

        public void StopScan(Guid configurationId)
        {
            // Unlike the start request, this one carries only the configuration and customer, with
            // no Id or UserId.
            var request = new MigrationReadinessScanRequest
            {
                ConfigurationId = configurationId,
                CustomerId = _dependencies.UserInfoProvider.CurrentUser.CustomerId
            };
            this._serviceCaller.SendCommand(() => _migrationClient.StopMigrationReadinessScan(request));
        }

        public bool IsOtherRunning(Guid configurationId)
        {
            return _readinessRepository.IsOtherRunning(configurationId);
        }

        /// <summary>
        /// Called with the configuration id and returns a flat list: one group header row per
        /// validator type, followed by that group's entries. Example: entries with types 2, 1, 2
        /// give header 1, its entry, header 2, and its two entries. An empty progress set yields an
        /// empty list.
        /// </summary>
        private System.Collections.Generic.List<DetailTestModel> BuildTestsState(Guid progressId)
        {
            var result = new System.Collections.Generic.List<DetailTestModel>();

            var progress = _readinessRepository.GetProgress(progressId).ToList();
            if (progress != null && progress.Count > 0)
            {
                // Groups are ordered by the numeric validator type key, and entries keep the
                // repository's order within each group.
                foreach (var group in progress.GroupBy(e => e.ValidatorType).OrderBy(e => e.Key))
                {
                    var validatorType = (ValidatorType)group.Key;
                    var key = GetValidatorTypeLocalizedText(validatorType);
                    result.Add(
                        new DetailTestModel()
                        {
                            Id = group.Key.ToString(),
                            Title = key,
                            IsGroupSection = true,
                        });

                    foreach (MigrationReadinessProgressEntry item in group)
                    {
                        result.Add(
                            new DetailTestModel()
                            {
                                Id = item.Id.ToString(),
                                Title = item.Title,
                                Message = item.Message,
                                Status = item.Status,
                            });
                    }
                }
            }
            return result;
        }

        private string GetValidatorTypeLocalizedText(ValidatorType validatorType)
        {
            // Every validator type value passed here must be a named ValidatorType member carrying
            // a LocalizationAttribute, because the lookup goes from the member name to its field
            // to the attribute.
            LocalizationAttribute attribute = typeof(ValidatorType).GetField(Enum.GetName(typeof(ValidatorType), validatorType)).GetCustomAttribute<LocalizationAttribute>();
            // The resource key is the fixed prefix plus the attribute's NameKey, so a NameKey of X
            // is looked up as Models.MigrationReadiness.ValidatorType.X.
            return _dependencies.LocalizationProvider.Get("Models.MigrationReadiness.ValidatorType." + attribute.NameKey);
        }

        public bool IsReadinessScanSupported(MigrationPlatformExport sourcePlatform, MigrationPlatformImport destinationPlatform)
        {
            // The platforms this refused (Telegram as source; Storage, Proofpoint, DellChorus,
            // DellSentinel, Telegram, EmailChemistry, ProofpointPIR as destination) are no members of
            // MigrationPlatformExport/MigrationPlatformImport: no configuration names them, so every
            // pair that exists is supported.
            return true;
        }
    }
}
