using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using mireza.Migration.SharePoint.MigrationApi.Models;
using Newtonsoft.Json;
using NLog;

namespace mireza.Migration.SharePoint.MigrationApi
{
    /// <summary>
    /// Takes the finished-job messages of one list's Migration API jobs off the queue monitor and
    /// records them: an item error becomes the item's result, a fatal error or a deleted job ends
    /// the list's migration with that message (thrown by ThrowIfError), a job end is logged.
    /// One worker thread consumes the jobs in the order they were added.
    /// </summary>
    public class MigrationApiResultsProcessor : IMigrationApiResultsProcessor
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(MigrationApiResultsProcessor));

        private readonly IConfigurationResolver configurationResolver;
        private readonly IUserStatistics userStatistics;
        private readonly IDbAccess documentLoader;
        private readonly IMigrationApiJobManager jobManager;
        private readonly Guid listUniqueId;
        private readonly string importName;
        private BlockingCollection<ResultsJob> jobs = new BlockingCollection<ResultsJob>();
        private Task worker;
        private string listUrl;
        private Exception error;

        public MigrationApiResultsProcessor(IConfigurationResolver configurationResolver, ISharePointPermissionManager permissionManager,
            IAzureContainerQueueManager containerQueueManager, IUserStatistics userStatistics, IDbAccess documentLoader,
            IMigrationApiJobManager jobManager, Guid listUniqueId, string importName, UserConfiguration userConfiguration)
        {
            this.configurationResolver = configurationResolver ?? throw new ArgumentNullException(nameof(configurationResolver));
            this.userStatistics = userStatistics;
            this.documentLoader = documentLoader;
            this.jobManager = jobManager;
            this.listUniqueId = listUniqueId;
            this.importName = importName ?? userConfiguration?.ImportName;
        }

        /// <summary>The extra detail saved with an item's result: where it landed on the list.</summary>
        public static string ExtraResultTemplate(bool isFolder, string path, string id, int listItemId)
        {
            return JsonConvert.SerializeObject(new { isFolder, path, id, listItemId });
        }

        public void Initialise(string listUrl)
        {
            this.listUrl = listUrl;
            if (jobs.IsAddingCompleted) jobs = new BlockingCollection<ResultsJob>();
            if (worker == null || worker.IsCompleted)
                worker = Task.Factory.StartNew(Consume, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public void Add(ResultsJob resultsJob)
        {
            ThrowIf.Argument.IsNull(resultsJob, nameof(resultsJob));
            jobs.Add(resultsJob);
        }

        public bool IsAddingCompleted() => jobs.IsAddingCompleted;

        public void ThrowIfError()
        {
            var e = error;
            if (e != null) throw new SharePointMigrationException(e.Message, e);
        }

        /// <summary>Stops taking jobs, waits for the queued ones, then lets the caller check its own errors.</summary>
        public void Close(Action checkExceptions)
        {
            jobs.CompleteAdding();
            worker?.Wait();
            checkExceptions?.Invoke();
            ThrowIfError();
        }

        public void Clear()
        {
            while (jobs.TryTake(out _)) { }
            error = null;
        }

        private void Consume()
        {
            foreach (var job in jobs.GetConsumingEnumerable())
            {
                try
                {
                    Process(job);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Results of job {0} on {1} could not be recorded", job.JobId, listUrl);
                    error = error ?? ex;
                }
            }
        }

        private void Process(ResultsJob job)
        {
            if (!string.IsNullOrEmpty(job.FatalErrorMessage))
            {
                Log.Error("Job {0} on {1} ({2}) ended: {3} {4}", job.JobId, listUrl, listUniqueId, job.MigrationStatus, job.FatalErrorMessage);
                error = error ?? new Exception(job.FatalErrorMessage);
                return;
            }

            if (job.Result != null)
            {
                ItemResultsHelper.ProcessResults(configurationResolver.Configuration, documentLoader, userStatistics,
                    new List<BatchResult> { job.Result }, MessageType.Document,
                    new List<IImportMessage> { new ImportMessageBase(job.Result.Id, 0) }, importName);
                return;
            }

            Log.Debug("Job {0} on {1}: {2}", job.JobId, listUrl, job.MigrationStatus);
        }
    }
}
