/*
 * Builds a snapshot of migration activity whose five properties are the only data members
 * serialized. Update starts five queries at once: connected servers, running overall migrations
 * and environment scan state from the primary migration client, the earliest schedule from the
 * scheduling repository, and the last audit record with a user. It then waits for all of them or
 * for the configured service timeout. If the timeout comes first it throws
 * ServiceCommunicationException and leaves the properties unchanged. Otherwise it sets the
 * properties from the results. Until Update completes, every property keeps its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common.Extensions;
using Newtonsoft.Json;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Models.Scheduling;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.Common;

namespace PoweredBy.Web.App
{
    [DataContract]
    public class ActivitySummary
    {
        private readonly IDataAccessDependencies _dataAccessDependencies;
        private readonly IPrimaryMigrationServiceClient _primaryClient;
        private readonly ApplicationConfiguration _config;

        private bool _hasRunningMigrations;
        private bool _hasScheduledMigrations;
        private bool _hasRunningEnvironmentScan;

        private DateTime? _nextScheduledTime;
        private DateTime? _lastUserActivity;

        public ActivitySummary(IDataAccessDependencies dataAccessDependencies, IGrpcClientsFactory grpcClientsFactory)
        {
            if (dataAccessDependencies == null)
            {
                throw new ArgumentNullException(nameof(dataAccessDependencies));
            }
            if (grpcClientsFactory == null)
            {
                throw new ArgumentNullException(nameof(grpcClientsFactory));
            }

            this._dataAccessDependencies = dataAccessDependencies;
            // The client is built once per instance and reused by every call to Update.
            this._primaryClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient();

            // Configuration is read once at construction, and its ServiceTimeout later bounds how
            // long Update waits.
            this._config = ApplicationConfiguration.GetConfiguration();
        }

        [DataMember]
        public bool HasRunningMigrations
        {
            get => this._hasRunningMigrations;
            private set => this._hasRunningMigrations = value;
        }

        [DataMember]
        public bool HasScheduledMigrations
        {
            get => this._hasScheduledMigrations;
            private set => this._hasScheduledMigrations = value;
        }

        [DataMember]
        public bool HasRunningEnvironmentScan
        {
            get => this._hasRunningEnvironmentScan;
            private set => this._hasRunningEnvironmentScan = value;
        }

        [DataMember]
        public DateTime? NextScheduledTime
        {
            get => this._nextScheduledTime;
            private set => this._nextScheduledTime = value;
        }

        [DataMember]
        public DateTime? LastUserActivity
        {
            get => this._lastUserActivity;
            private set => this._lastUserActivity = value;
        }

        public async Task Update()
        {
            Task<List<ActiveSecondaryServiceData>> secondaryServicesTask = this._primaryClient.GetConnectedServers();
            Task<Dictionary<string, MigrationProcessState>> overallMigrationsTask =
                this._primaryClient.GetRunningOverallMigrations();
            Task<EnvironmentMigrationScanStatusModel> environmentScannerTask = this._primaryClient.GetEnvironmentScanState();

            // Each stored schedule's Data is deserialized from JSON, and the one with the earliest
            // ScheduleOn is taken. An empty repository gives null, which later means there are no
            // scheduled migrations.
            Task<ScheduleByDateTimeModel> scheduleByTask =
                this._dataAccessDependencies.MigrationSchedulingRepository.GetAsync().ContinueWith(e => e.Result
                    .Select(s => JsonConvert.DeserializeObject<ScheduleByDateTimeModel>(s.Data)).OrderBy(s => s.ScheduleOn)
                    .FirstOrDefault());

            // GetAuditData is synchronous, so Task.Run lets it overlap the other queries.
            // LastOrDefault picks the last record in the returned order with a non-empty User, or
            // null.
            Task<AuditRecord> lastUserActivity = Task.Run(() =>
                this._dataAccessDependencies.AuditRepository.GetAuditData(new AuditSearchParameters()).LastOrDefault(e =>
                    !string.IsNullOrEmpty(e.User)));

            Task allTasks = Task.WhenAll(secondaryServicesTask, overallMigrationsTask, scheduleByTask, lastUserActivity,
                environmentScannerTask);
            //we will wait either for the main task completes or until timeout
            await Task.WhenAny(allTasks, Task.Delay(this._config.ServiceTimeout)).ConfigureAwait(false);

            // Tasks that miss the timeout are not cancelled and keep running. A task that faulted
            // counts as completed here, and its exception surfaces when its Result is read below.
            if (!allTasks.IsCompleted)
            {
                //tasks timeout is reached so we wont have any valid values
                throw new ServiceCommunicationException();
            }

            bool migrationsRunningOnSecondaryServices =
                secondaryServicesTask.Result.Any(e => e.RunningMigrationsCount > 0);

            // Any entry in the returned dictionary, whatever its state, counts as a running
            // migration.
            bool migrationsRunningOnResourceForest = overallMigrationsTask.Result.Any();
            // A null scan state means no scan is in progress.
            this.HasRunningEnvironmentScan = environmentScannerTask.Result != null && environmentScannerTask.Result.Status.IsInProgress();
            // For example, three servers reporting 0, 2 and 0 running migrations make this true
            // even with an empty dictionary.
            this.HasRunningMigrations = migrationsRunningOnSecondaryServices || migrationsRunningOnResourceForest;
            this.HasScheduledMigrations = scheduleByTask.Result != null;
            // When no schedule exists, NextScheduledTime is left as it was.
            if (this.HasScheduledMigrations)
            {
                this.NextScheduledTime = scheduleByTask.Result.ScheduleOn.ToUniversalTime();
            }

            // This is null when no audit record has a user. ToUniversalTime treats a Date of Local
            // or Unspecified kind as local time.
            this.LastUserActivity = lastUserActivity.Result?.Date.ToUniversalTime();
        }
    }
}
