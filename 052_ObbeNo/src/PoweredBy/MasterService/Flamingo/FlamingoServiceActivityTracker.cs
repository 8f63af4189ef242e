/*
 * Turns migration lifecycle events (start, cancel, completion, failure, item failure) and
 * infrastructure snapshots into Flamingo activity items and hands them to the callback manager.
 * Each public method calls CheckIsFlamingoVersion before any other work; the infrastructure method
 * runs its null check first. Each then delegates to a private builder that yields, stamps the item
 * with the current UTC time and sends it under the configuration's ImportDomain. Start-data events
 * carry a serialized configuration that is deserialized on every call, while processing events
 * reuse the already-parsed Configuration. The builders catch and log their own exceptions, except
 * the completion path, whose counting and reporting steps are awaited without a local catch.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Flamingo;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Common.Models;
using mireza.Migration.Core;
using mireza.Migration.Core.TotalStats;
using MelveVia.Grpc.Clients.Controllers.Migration;
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Clients.Controllers.UserActivity;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Common.Mappers;

namespace PoweredBy.MasterService.Flamingo
{
    public partial class FlamingoServiceActivityTracker : IFlamingoServiceActivityTracker
    {
        /// <summary>
        /// Static named logger shared by all instances; every logged tracking error carries the
        /// method name and activity type as extra arguments.
        /// </summary>
        private static readonly Logger m_logger = LogManager.GetLogger("FlamingoActivity");
        private readonly IFlamingoCallbackManager m_flamingoCallbackManager;
        private readonly IStatisticMigrationRepository m_statisticMigrationRepository;
        private readonly IMappingService m_mapper;
        private readonly ITotalStatisticsFactory m_totalStatisticsFactory;

        /// <summary>
        /// All four dependencies are required; a null one throws ArgumentNullException here, so
        /// later methods use the fields without checks.
        /// </summary>
        public FlamingoServiceActivityTracker(IFlamingoCallbackManager flamingoCallbackManager, IStatisticMigrationRepository statisticMigrationRepository, IMappingService mapper,
            ITotalStatisticsFactory totalStatisticsFactory
            )
        {
            m_flamingoCallbackManager = flamingoCallbackManager ?? throw new ArgumentNullException(nameof(flamingoCallbackManager));
            m_statisticMigrationRepository = statisticMigrationRepository ?? throw new ArgumentNullException(nameof(statisticMigrationRepository));
            m_mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            m_totalStatisticsFactory = totalStatisticsFactory ?? throw new ArgumentNullException(nameof(totalStatisticsFactory));

        }
        
        #region public methods

        /// <summary>
        /// Deserialization happens inside the awaited builder, so a malformed configuration is
        /// logged there rather than thrown to the caller.
        /// </summary>
        public async Task TrackStartMigration(StartMigrationData migrationData)
        {
            m_flamingoCallbackManager.CheckIsFlamingoVersion();

            await CreateTrackStartMigrationItem(migrationData).ConfigureAwait(false);

        }

        public async Task TrackCancelMigration(StartMigrationData migrationData)
        {
            m_flamingoCallbackManager.CheckIsFlamingoVersion();

            // The wrapped deserialization turns a bad configuration into a failed result instead
            // of an exception; on failure nothing is sent and only the status message is logged.
            var activityTrackResult = SafeActionUtil.Execute(()=> ConfigurationUtils.DeserializeConfiguration(migrationData.SerializedConfigurationData,migrationData.ApplicationName));

            if (activityTrackResult.Success)
            {
                //Track activity
                await CreateMigrationInformation(activityTrackResult.Value, migrationData.UserName, migrationData.SessionId).ConfigureAwait(false);
            }
            else
            {
                // Logged under MigrationCanceled, the activity this path would otherwise have
                // sent.
                m_logger.Error(new Exception(activityTrackResult.Status.Message), nameof(TrackCancelMigration), ActivityType.MigrationCanceled.ToString());
            }

        }

        /// <summary>
        /// Overload for a migration already in processing: its Configuration is already parsed, so
        /// there is no deserialization step or failure branch.
        /// </summary>
        public async Task TrackCancelMigration(ProcessingMigrationInfo processingMigration)
        {
            m_flamingoCallbackManager.CheckIsFlamingoVersion();

            //Track activity
            await CreateMigrationInformation(processingMigration.Configuration, processingMigration.UserName, processingMigration.SessionId).ConfigureAwait(false);
        }

        public async Task TrackCompletedMigration(ProcessingMigrationInfo processingMigration, MigrationStateInfo migrationStateInfo)
        {
            m_flamingoCallbackManager.CheckIsFlamingoVersion();

            await TrackMigrationResultInfo(processingMigration, migrationStateInfo).ConfigureAwait(false);

        }


        public async Task TrackFailedMigration(StartMigrationData migrationData,string errorMessage)
        {
            m_flamingoCallbackManager.CheckIsFlamingoVersion();

            await TrackFailedMigrationItemInfo(migrationData, errorMessage).ConfigureAwait(false);
        }

        public async Task TrackFailedMigrationItem(ProcessingMigrationInfo processingMigration, string itemId)
        {
            m_flamingoCallbackManager.CheckIsFlamingoVersion();

            await TrackFailedMigrationItemInfo(processingMigration, itemId).ConfigureAwait(false);
        }

        /// <summary>
        /// Only activeSecondaries is validated; countQueuedMigrationItems is passed on as given, so
        /// zero or negative values are reported unchanged.
        /// </summary>
        public async Task TrackInfrastructureActivity(List<ActiveSecondaryServiceData> activeSecondaries, int countQueuedMigrationItems)
        {
            ThrowIf.Argument.IsNull(activeSecondaries, nameof(activeSecondaries));
            m_flamingoCallbackManager.CheckIsFlamingoVersion();

            await TrackInfrastructure(activeSecondaries, countQueuedMigrationItems).ConfigureAwait(false);

        }
        #endregion

        #region private methods

        private async Task CreateTrackStartMigrationItem(StartMigrationData e)
        {
            // Task.Yield makes the rest run as a continuation, so the caller regains control
            // before deserialization and the send begin.
            await Task.Yield();

            try
            {
                // Unlike the cancel and failure paths, deserialization here sits inside the try,
                // so a bad configuration is logged under MigrationStarted and nothing is sent.
                var config = ConfigurationUtils.DeserializeConfiguration(e.SerializedConfigurationData, e.ApplicationName);

                // The "s" pattern gives yyyy-MM-ddTHH:mm:ss with no zone marker even though the
                // value is UTC; a null session id becomes the empty Guid's text, never null.
                var activityItem = new FlamingoActivityItem
                {
                    ActivityType = ActivityType.MigrationStarted,
                    ActivityTime = DateTime.UtcNow.ToString("s"),
                    Platform = config.MigrationPlatform,
                    Message = Resource.Out.FlamingoActivityTrackerMigrationStarted,
                    User = e.UserName,
                    SessionToken = e.SessionId.GetValueOrDefault().ToString()
                };

                // The item is routed by the configuration's ImportDomain, taken from the same
                // deserialized configuration as the platform.
                await m_flamingoCallbackManager.TrackUserActivityAsync(config.ImportDomain, activityItem).ConfigureAwait(false);

            }
            catch (Exception ex)
            {

                m_logger.Error(ex, nameof(CreateTrackStartMigrationItem), (ActivityType.MigrationStarted).ToString());

            }
        }

        /// <summary>
        /// Shared by both TrackCancelMigration overloads; it always sends MigrationCanceled with
        /// the migration-ended resource message.
        /// </summary>
        private async Task CreateMigrationInformation(Configuration configuration, string userName, Guid? sessionId)
        {
            await Task.Yield();

            try
            {
                FlamingoActivityItem activityItem = new()
                {
                    ActivityType = ActivityType.MigrationCanceled,
                    ActivityTime = DateTime.UtcNow.ToString("s"),
                    Platform = configuration.MigrationPlatform,
                    Message = Resource.Out.FlamingoActivityTrackerMigrationEnded,
                    User = userName,
                    SessionToken = sessionId.GetValueOrDefault().ToString()
                };

                // Errors from the send are caught below and logged, so a failed report never
                // reaches either cancel caller.
                await m_flamingoCallbackManager.TrackUserActivityAsync(configuration.ImportDomain, activityItem).ConfigureAwait(false);
            }
            catch (Exception ex)
            {

                m_logger.Error(ex, nameof(CreateMigrationInformation), ActivityType.MigrationCanceled.ToString());
            }
            
        }

        /// <summary>
        /// Counts active migrations once with totalCountsOnly and reuses that result for the
        /// overall total report and then the per-user report, in that order. With no try/catch
        /// here, an exception from these steps reaches the TrackCompletedMigration caller.
        /// </summary>
        private async Task TrackMigrationResultInfo(ProcessingMigrationInfo processingMigration, MigrationStateInfo migrationStateInfo)
        {
            await Task.Yield();

            var totalActiveMigrations = await GetCountActiveMigrations(processingMigration.Configuration, totalCountsOnly: true);

            await CreateTotalActiveMigration(totalActiveMigrations, processingMigration.Configuration, migrationStateInfo: migrationStateInfo).ConfigureAwait(false);
            
            await CreateUserTotalActiveMigration(totalActiveMigrations, processingMigration.Configuration, processingMigration.UserName, processingMigration.SessionId).ConfigureAwait(false);
        }

        private async Task TrackFailedMigrationItemInfo(StartMigrationData migrationData,string errorMessage)
        {
            await Task.Yield();

            // Same wrapped deserialization as the cancel path; a failure is logged with its status
            // message and no item is sent.
            var result = SafeActionUtil.Execute(() => ConfigurationUtils.DeserializeConfiguration(migrationData.SerializedConfigurationData, migrationData.ApplicationName));

            if (result.Success)
            {
                try
                {

                    // errorMessage is inserted into the resource text through string.Format as its
                    // first argument.
                    var activityItem = new FlamingoActivityItem
                    {
                        ActivityType = ActivityType.MigrationFailed,
                        ActivityTime = DateTime.UtcNow.ToString("s"),
                        Platform = result.Value.MigrationPlatform,
                        Message = string.Format(Resource.Out.FlamingoActivityTrackerInvalidMigreationInfo, errorMessage),
                        User = migrationData.UserName,
                        SessionToken = migrationData.SessionId.GetValueOrDefault().ToString(),
                    };

                    await m_flamingoCallbackManager.TrackUserActivityAsync(result.Value.ImportDomain, activityItem).ConfigureAwait(false);
                    
                }
                catch (Exception e)
                {

                    m_logger.Error(e, nameof(TrackFailedMigrationItemInfo), ActivityType.MigrationFailed.ToString());
                }
            }
            else
            {
                m_logger.Error(result.Status.Message, nameof(TrackFailedMigrationItemInfo), ActivityType.MigrationFailed.ToString());

            }

        }

        private async Task TrackFailedMigrationItemInfo(ProcessingMigrationInfo processingMigration, string itemId)
        {
            await Task.Yield();

            try
            {
                // The item's status text from the statistics repository, looked up by overall
                // migration id and item id, becomes the activity Message; a failed lookup falls
                // into the catch and nothing is sent.
                var migrationItem = m_statisticMigrationRepository.GetMigrationItemStatus(processingMigration.OverallMigrationId, itemId);

                var activityItem = new FlamingoActivityItem
                {
                    ActivityType = ActivityType.MigrationItemFailed,
                    ActivityTime = DateTime.UtcNow.ToString("s"),
                    Platform = processingMigration.Configuration.MigrationPlatform,
                    Message = migrationItem,
                    User = processingMigration.UserName,
                    SessionToken = processingMigration.SessionId.GetValueOrDefault().ToString()
                };

                await m_flamingoCallbackManager.TrackUserActivityAsync(processingMigration.Configuration.ImportDomain, activityItem).ConfigureAwait(false);
            }
            catch (Exception e)
            {

                m_logger.Error(e, nameof(TrackFailedMigrationItemInfo), ActivityType.MigrationItemFailed.ToString());
            }
        }

        private async Task TrackInfrastructure(List<ActiveSecondaryServiceData> activeSecondaries, int countQueuedMigrationItems)
        {
            await Task.Yield();

            try
            {
                // Infrastructure items carry no user, session or platform and are sent through
                // TrackInfrastructureActivityAsync with no ImportDomain; the caller's list is
                // assigned as is.
                var activityItem = new FlamingoInfrastructureActivityItem
                {
                    ActivityType = ActivityType.Infrastructure,
                    ActivityTime = DateTime.UtcNow.ToString("s"),
                    Message = Resource.Out.FlamingoActivityTrackerMessage,
                    ActiveSecondaries = activeSecondaries,
                    CountQueuedMigrationItems = countQueuedMigrationItems
                };

                await m_flamingoCallbackManager.TrackInfrastructureActivityAsync(activityItem).ConfigureAwait(false);
            }
            catch (Exception e)
            {

                m_logger.Error(e, nameof(TrackFailedMigrationItemInfo), ActivityType.Infrastructure.ToString());
            }
        }

        #endregion
    }

    
}
