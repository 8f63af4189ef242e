using System;
using System.Threading;
using System.Threading.Tasks;
using mireza.Migration.Core;
using mireza.Migration.MigrationProcess.Interfaces;
using NLog;

namespace PoweredBy.SlaveService
{
    /// <summary>
    /// The worker's hold on one migration: its configuration, process controller and statistics
    /// synchronizer. Every delay it synchronizes the user and total statistics and looks at the
    /// controller; once items have run and none is left, it raises NoNewItemToProcess (once).
    /// </summary>
    public class MasterServiceNode
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(MasterServiceNode));

        private readonly Configuration configuration;
        private readonly IProcessController controller;
        private readonly StatisticsSynchronizer synchronizer;
        private readonly int delayTime;
        private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();
        private bool hadItems;
        private int noNewItemRaised;

        public event EventHandler NoNewItemToProcess;

        public MasterServiceNode(Configuration configuration, IProcessController controller, StatisticsSynchronizer synchronizer, int delayTime)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.controller = controller ?? throw new ArgumentNullException(nameof(controller));
            this.synchronizer = synchronizer ?? throw new ArgumentNullException(nameof(synchronizer));
            this.delayTime = delayTime;
            Task.Factory.StartNew(this.SynchronizeLoop, TaskCreationOptions.LongRunning);
        }

        public IProcessController GetMigrationProcessController() => this.controller;

        public StatisticsSynchronizer GetStatisticsSynchronizer() => this.synchronizer;

        /// <summary>
        /// The configuration the migration runs with (its statistics database settings).
        /// </summary>
        public Configuration GetMigrationProcessInternalEntrySettings() => this.configuration;

        /// <summary>
        /// Stops the controller (killing its processes on shutdown), runs a last synchronization and
        /// releases the synchronizer.
        /// </summary>
        public void Dispose(bool isShutdown, string migrationId)
        {
            Logger.Info("Disposing migration {0} (shutdown: {1}).", migrationId, isShutdown);
            this.tokenSource.Cancel();
            this.controller.Dispose(isShutdown);
            try
            {
                this.synchronizer.TryRunSynchronizeUserStatistics();
                this.synchronizer.TryRunSynchronizeTotalStatistics();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Final synchronization of migration {0} failed.", migrationId);
            }
            this.synchronizer.Dispose();
        }

        private void SynchronizeLoop()
        {
            while (!this.tokenSource.IsCancellationRequested)
            {
                try
                {
                    this.synchronizer.TryRunSynchronizeUserStatistics();
                    this.synchronizer.TryRunSynchronizeTotalStatistics();

                    var count = this.controller.CurrentlyProcessingItemsCount;
                    if (count > 0)
                    {
                        this.hadItems = true;
                    }
                    else if (this.hadItems && Interlocked.Exchange(ref this.noNewItemRaised, 1) == 0)
                    {
                        this.NoNewItemToProcess?.Invoke(this, EventArgs.Empty);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Synchronization failed.");
                }

                try
                {
                    Task.Delay(this.delayTime, this.tokenSource.Token).Wait();
                }
                catch (AggregateException)
                {
                    // cancelled: the loop ends
                }
            }
        }
    }
}
