/*
 * Tracks one secondary node for the master: identity fields copied from the SlaveService model, an
 * error counter, the last migration start time and an availability state of running migrations and
 * requested items. A reader-writer lock guards the counter and the time. The Client property hands
 * out the gRPC client and rebuilds it from the factory once the client's executor raises
 * OnDeadlineErrorOverEvent, moving the handler to the new client. Removing a requested item also
 * stores its elapsed time through the user migration time repository on a background task.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Protos.MigrationExecution;
using NLog;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.MasterService.Models;
using PoweredBy.MigrationInterface.Models;
using PoweredBy.MigrationService.Common.Utils;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using mireza.Common;

namespace PoweredBy.MasterService
{
    public class SlaveServiceInfo
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// NoRecursion: a thread already holding this lock must not take it again, so members that
        /// lock must not call each other while inside it.
        /// </summary>
        private readonly ReaderWriterLockSlim slaveServiceLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private int errors;
        /// <summary>
        /// Starts at construction time, so before the first UpdateLastMigrationStartTime it is
        /// about equal to StartTimeUtc.
        /// </summary>
        private DateTime lastMigrationStartTime = DateTime.UtcNow;

        private readonly AvalabilityNodeState state;
        private readonly IGrpcClientsFactory grpcClientsFactory;
        private readonly IUserMigrationTimeRepository userMigrationTimeRepository;
        /// <summary>
        /// Set by the deadline event handler and cleared by GetSecondaryMigrationservice after each
        /// rebuild attempt, whether or not it succeeded.
        /// </summary>
        private bool isRecreateClientNeeded = false;
        private ISecondaryMigrationServiceClient client;
        /// <summary>
        /// Serialises the rebuild check and the read of client, so two callers cannot both rebuild
        /// after a single event.
        /// </summary>
        private readonly object recreateClientlock = new object();

        public SlaveServiceInfo(IGrpcClientsFactory grpcClientsFactory,
            Models.SlaveService slave,
            ISecondaryMigrationServiceClient secondaryServiceClient,
            IUserMigrationTimeRepository userMigrationTimeRepository)
        {
            ThrowIf.Argument.IsNull(slave, $"{nameof(slave)} is null");
            ThrowIf.Argument.IsNull(secondaryServiceClient, $"{nameof(secondaryServiceClient)} is null");
            this.grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
            this.userMigrationTimeRepository = userMigrationTimeRepository ?? throw new ArgumentNullException(nameof(userMigrationTimeRepository));
            this.SlaveId = slave.SlaveId;
            this.HostName = slave.HostName;
            this.VMName = slave.VMName;
            this.MaxUsers = slave.MaxUsers;
            this.Version = slave.Version;
            this.IsPrimary = slave.IsPrimary;
            this.PendingOperation = slave.PendingOperation;
            this.client = secondaryServiceClient;
            // This subscription is what marks the client for rebuild; each rebuild moves it to the
            // new client.
            this.client.GrpcServiceExecuter.OnDeadlineErrorOverEvent += GrpcServiceExecuter_OnDeadlineErrorOverEvent;
            this.state = new AvalabilityNodeState();
        }

        public DateTime StartTimeUtc { get; } = DateTime.UtcNow;

        public DateTime LastMigrationStartTimeUtc
        {
            get
            {
                using (new ReadLocker(this.slaveServiceLock))
                {
                    return this.lastMigrationStartTime;
                }
            }
        }


        public string SlaveId { get; private set; }
        /// <summary>
        /// Each read may swap in a new client; references taken earlier keep pointing at the old
        /// one.
        /// </summary>
        public ISecondaryMigrationServiceClient Client => this.GetSecondaryMigrationservice();
        public string HostName { get; private set; }
        public string VMName { get; set; }
        public int MaxUsers { get; private set; }
        public string Version { get; set; }
        public bool IsPrimary { get; set; }
        public PendingOperation PendingOperation { get; private set; }

        /// <summary>
        /// The lock only covers reading the reference; state is readonly, so the same instance is
        /// always returned.
        /// </summary>
        public AvalabilityNodeState State
        {
            get
            {
                using (new ReadLocker(this.slaveServiceLock))
                {
                    return this.state;
                }
            }
        }

        public int Errors
        {
            get
            {
                using (new ReadLocker(this.slaveServiceLock))
                {
                    return this.errors;
                }
            }
        }

        public void ErrorRaised()
        {
            using (new WriteLocker(this.slaveServiceLock))
            {
                this.errors++;
            }
        }

        public void ClearErrors()
        {
            using (new WriteLocker(this.slaveServiceLock))
            {
                this.errors = 0;
            }
        }

        public void UpdateLastMigrationStartTime()
        {
            using (new WriteLocker(this.slaveServiceLock))
            {
                this.lastMigrationStartTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Does nothing when the migration is not among the running migrations, so no time is
        /// logged for unknown migrations.
        /// </summary>
        public void TryRemoveRequestedItem(string migrationId, string itemId, string domain)
        {
            // GetCopyRunningMigration returns a snapshot, and the check is made on that copy
            // before the removal on the live state.
            if (this.State != null && this.State.GetCopyRunningMigration().ContainsKey(migrationId))
            {
               var elapsedTime = this.State.TryRemoveRequestedItem(migrationId, itemId);
               // The state returns TimeSpan.MinValue when no time was recorded for the item;
               // InsertLogMigrationItemTime drops that case.
               InsertLogMigrationItemTime(domain, itemId, elapsedTime);
            }
        }

        private void InsertLogMigrationItemTime(string domain, string itemId, TimeSpan elapsedTime)
        {
            if (string.IsNullOrEmpty(domain))
            {
                logger.Warn("Could not insert migration time for item due to domain is empty. Item id: {0}", itemId);
                return;
            }
            if (elapsedTime == TimeSpan.MinValue)
            {
                logger.Warn("Could not insert migration time for item due to time is not set. Item id: {0}", itemId);
                return;
            }
            // Runs without being awaited: the caller continues at once, and repository failures
            // are only logged. Example: an elapsed time of 1500.7 ms is stored as 1500, since the
            // cast to long truncates.
            Task.Run(() =>
           {
               try
               {
                   this.userMigrationTimeRepository.Insert(domain, itemId, (long)elapsedTime.TotalMilliseconds);
                   logger.Debug("Inserted migration time for item {0} Item time: {1}", itemId, elapsedTime.TotalMilliseconds);
               }
               catch (Exception ex)
               {
                   logger.Error(ex, "Could not insert migration time elapsed for item {0} Domain: {1}", itemId);
               }
           });
        }

        public bool CheckIsMigrationItemRequestedToMigration(string migrationId, string itemId)
        {
            var result = false;
            if (this.State != null)
            {
               var allMigrationsInfo = this.State.GetCopyRunningMigration();
               // A missing migration id or a null State gives false.
               if (allMigrationsInfo.ContainsKey(migrationId) && allMigrationsInfo.TryGetValue(migrationId,out var migrationInfo))
                {
                    // True when any requested item of that migration has this id.
                    result = migrationInfo.Any(x => x.ItemId == itemId);
                };
            }
            return result;
        }

        private void GrpcServiceExecuter_OnDeadlineErrorOverEvent(object sender, EventArgs e)
        {
            // Only raises the flag; the rebuild happens on the next Client read.
            this.isRecreateClientNeeded = true;
            logger.Info("Setting isRecreateClientNeeded to true");
        }

        private ISecondaryMigrationServiceClient GetSecondaryMigrationservice()
        {
            lock (this.recreateClientlock)
            {
                if (this.isRecreateClientNeeded)
                {
                    try
                    {
                        logger.Info("Recreating SecondaryServiceClient for {0}", this.SlaveId);
                        // The new client is built for the same SlaveId before the old one is
                        // touched, so a factory failure leaves the current client in place.
                        var newClient = grpcClientsFactory.BuildSecondaryMigrationServiceClient(this.SlaveId, true);
                        // Unsubscribing first keeps later events from the old client from setting
                        // the flag again.
                        this.client.GrpcServiceExecuter.OnDeadlineErrorOverEvent -= GrpcServiceExecuter_OnDeadlineErrorOverEvent;
                        this.client = newClient;
                        this.client.GrpcServiceExecuter.OnDeadlineErrorOverEvent += GrpcServiceExecuter_OnDeadlineErrorOverEvent;
                        logger.Info("Recreation SecondaryServiceClient for {0} completed", this.SlaveId);
                    }
                    catch (Exception ex)
                    {
                        // The old client is kept, and since the flag is cleared in finally, no
                        // further rebuild is tried until another deadline event.
                        logger.Error(ex, "GetSecondarMigrationservice failed to recrate client");
                    }
                    finally
                    {
                        this.isRecreateClientNeeded = false;
                    }
                }
                return this.client;
            }
        }
    }
}
