using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;

namespace PoweredBy.Common.FileCompressionManager
{
    /// <summary>
    /// A manager for using local file system worker object to zip up collections of local files
    /// </summary>
    public class FileCompressionManager : IFileCompressionManager, IDisposable
    {
        /// <summary>
        /// Shares its logger name with the worker, so both write to the same log.
        /// </summary>
        protected static readonly Logger Logger = LogManager.GetLogger(ResourceStrings.GetString(1006291641));

        private readonly System.Timers.Timer timerForJobs = new System.Timers.Timer();
        private readonly Queue<FileCompressionJob> compressionJobQueue = new Queue<FileCompressionJob>();
        private readonly List<FileCompressionJob> workingCompressionJobs = new List<FileCompressionJob>();
        private readonly WorkCompleted notifyWorkComplete;
        private readonly JobCompleted notifyJobComplete;
        private readonly int maxWorkerThreads;
        /// <summary>
        /// Static, so every manager instance in the process shares one lock around its queue.
        /// </summary>
        private static readonly object lockingObject = new object();
        public delegate void WorkCompleted();
        public delegate void JobCompleted(FileCompressionJob job);
        private FileCompressionManagerStatus managerStatus;
        private bool disposed = false;
        /// <summary>
        /// Constructor which will start the manager and process threads which are able to coordinate workers
        /// to zip up sets of files and place the compressed zip files into a specified local file system directory
        /// </summary>
        /// <param name="workCompletedCallback">The callback function to be invoked by the manager when a check is performed that no jobs/tasks exist to process</param>
        /// <param name="jobCompletedCallback">The callback function to be invoked by the manager any time a job or task has been completed</param>
        /// <param name="jobCheckIntervalSeconds">How often to check for new zip file jobs</param>
        /// <param name="immediateStart">Whether to start work as soon as the manager instance constructor is called</param>
        /// <param name="maxNumberOfWorkers">The number of local system workers who should be able to zip up files and directories concurrently</param>
        public FileCompressionManager(WorkCompleted workCompletedCallback, JobCompleted jobCompletedCallback, int jobCheckIntervalSeconds = 60, bool immediateStart = false, int maxNumberOfWorkers = 1)
        {
            // Intervals below 30 seconds fall back to 60 seconds rather than to the 30-second
            // floor. For example, 45 gives 45000 ms but 10 gives 60000 ms.
            timerForJobs.Interval = jobCheckIntervalSeconds >= 30 ? jobCheckIntervalSeconds * 1000 : 60000;
            timerForJobs.Elapsed += new ElapsedEventHandler(OnTimedEvent);

            //Optional Callbacks
            if (workCompletedCallback != null) notifyWorkComplete = workCompletedCallback;
            if (jobCompletedCallback != null) notifyJobComplete = jobCompletedCallback;

            //Concurrency Settings
            if (maxNumberOfWorkers > 0) maxWorkerThreads = maxNumberOfWorkers;

            // Without immediateStart nothing runs until StartFileCompressionManager is called.
            if (immediateStart) timerForJobs.Start();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls return at once.
            if (disposed) return;

            //Free Managed Resources
            disposed = true;
            if (timerForJobs != null)
            {
                // Unhooking the handler before disposing stops a tick that is already queued from
                // reaching this instance.
                timerForJobs.Elapsed -= OnTimedEvent;
                timerForJobs.Dispose();
            }

            Dispose(true);
        }

        /// <summary>
        /// Starts the file compression manager which will periodically check for compression jobs to process
        /// </summary>
        /// <param name="jobCheckIntervalSeconds">How long to wait before checking for work</param>
        public void StartFileCompressionManager(int jobCheckIntervalSeconds = 60)
        {
            if (timerForJobs == null)
            {
                Logger.Trace(ResourceStrings.GetString(1006291676));
                return;
            }
            // Applies the same 30-second floor and 60-second fallback as the constructor.
            if (jobCheckIntervalSeconds >= 30) timerForJobs.Interval = jobCheckIntervalSeconds * 1000;
            else timerForJobs.Interval = 60000;


            timerForJobs.Start();
        }

        /// <summary>
        /// Internal callback for the timer which checks for new compress file jobs
        /// </summary>
        /// <param name="source">The event source object</param>
        /// <param name="e">Potentially relevant event arguments for the job search</param>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            // Skips this tick while the previous tick is still dispatching, because timer ticks
            // can overlap on thread-pool threads.
            if (managerStatus == FileCompressionManagerStatus.Running) return;
            try
            {
                ProcessWorkersForJobs();
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, ResourceStrings.GetString(1006291518));
                // Leaves the status at Error until a later tick resets it to Running.
                managerStatus = FileCompressionManagerStatus.Error;
            }
        }

        /// <summary>
        /// Adds a job to the queue for the compression manager
        /// </summary>
        /// <param name="job">The zipping up files job which needs to be placed into the queue</param>
        public void AddFileCompressionJob(FileCompressionJob job)
        {
            try
            {
                lock (lockingObject)
                {
                    // A null job or a JobID already waiting in the queue is dropped without
                    // notice. A JobID that is already being worked on can still be queued again.
                    if (IsUniqueJob(job)) compressionJobQueue.Enqueue(job);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, ResourceStrings.GetString(1006291518));
            }
        }

        /// <summary>
        /// A bulk job changer which is thread safe
        /// </summary>
        /// <param name="jobs"></param>
        public void AddManyFileCompressJobs(IEnumerable<FileCompressionJob> jobs)
        {
            try
            {
                lock (lockingObject)
                {
                    foreach (var job in jobs)
                    {
                        // The whole batch is added under one lock, so no dequeue can interleave
                        // partway. An exception stops the rest of the batch.
                        if (IsUniqueJob(job)) compressionJobQueue.Enqueue(job);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, ResourceStrings.GetString(1006291518));
            }
        }

        /// <summary>
        /// True if the job is unique and not currently in the queue
        /// </summary>
        bool IsUniqueJob(FileCompressionJob job)
        {
            // Only the waiting queue is checked, and callers must hold lockingObject.
            return job != null && !compressionJobQueue.Any(e => e.JobID == job.JobID);
        }

        /// <summary>
        /// Dequeues a job from the concurrent queue thread safely
        /// </summary>
        /// <returns>The next job waiting to be processed, or null if there is none</returns>
        private FileCompressionJob DequeueFileCompressionJob()
        {
            try
            {
                lock (lockingObject)
                {
                    // Any and Dequeue run under the same lock, so an empty queue yields null
                    // instead of throwing.
                    if (compressionJobQueue.Any()) return compressionJobQueue.Dequeue();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, ResourceStrings.GetString(1006291565));
            }
            return null;
        }

        /// <summary>
        /// Gets a list of all the concurrent compression jobs still left to complete there are any
        /// </summary>
        /// <returns>A collection of all of the activity jobs which are still in the manager's queue</returns>
        public IEnumerable<FileCompressionJob> GetListOfCompressionJobs()
        {
            try
            {
                lock (lockingObject)
                {
                    // Returns a snapshot, so callers can enumerate it while workers keep
                    // dequeuing.
                    if (compressionJobQueue != null) return compressionJobQueue.ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, ResourceStrings.GetString(1006291353));
            }


            return new List<FileCompressionJob>();
        }

        /// <summary>
        /// Gets the manager status report
        /// </summary>
        /// <returns>The current status of the compression manager, which may or may not be idle</returns>
        public FileCompressionManagerStatus GetManagerStatus()
        {
            return managerStatus;
        }

        /// <summary>
        /// Callback function when the job is complete to adjust the job tracker for the manager
        /// </summary>
        public void HandleFileCompressionWorkerJobComplete(FileCompressionJob job, TimeSpan jobTime)
        {
            var completedJob = job;
            try
            {
                bool jobRemoved = false;
                bool allWorkDone = false;
                lock (lockingObject)
                {
                    var workingJob = workingCompressionJobs.FirstOrDefault(e => e.JobID.Equals(completedJob?.JobID));

                    if (workingJob != null)
                    {
                        workingCompressionJobs.Remove(workingJob);
                        jobRemoved = true;
                    }
                    // Work-completed fires only when nothing is working and nothing is waiting, so it
                    // can fire once per drained queue.
                    allWorkDone = workingCompressionJobs.Any() == false && compressionJobQueue.Any() == false;
                }
                if (jobRemoved)
                {
                    NotifyJobComplete(completedJob);
                }
                if (allWorkDone)
                {
                    NotifyWorkCompleted();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, ResourceStrings.GetString(1006291353));
            }
        }

        /// <summary>
        /// Callback event handler which allows the manager to record when a worker changes status
        /// </summary>
        /// <param name="jobID">The job/batch ID to locate in the current job list</param>
        /// <param name="status">The new status of the worker/task to update in the master manager queue</param>
        public void HandleFileCompressionWorkerStatusChange(string jobID, FileCompressionJobStatus status)
        {
            var wrapperID = jobID;
            try
            {
                lock (lockingObject)
                {
                    var job = workingCompressionJobs.FirstOrDefault(e => e.JobID.Equals(wrapperID));
                    if (job != null)
                    {
                        job.Status = status;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, ResourceStrings.GetString(1006291353));
            }
        }

        /// <summary>
        /// Private function which initiates all the workers as needed (with a max limit for the manager)
        /// when they are idle and not working on other tasks
        /// </summary>
        private void ProcessWorkersForJobs()
        {
            var managerContinue = true;

            managerStatus = FileCompressionManagerStatus.Running;
            // Returns early when every worker slot is already in use, so a full pool costs only
            // one count check per tick.
            if (workingCompressionJobs.Count >= maxWorkerThreads)
            {
                managerStatus = FileCompressionManagerStatus.Idle;
                return;
            }

            while (managerContinue)
            {
                // Dispatching stops either at the worker limit or when the queue is empty. For
                // example, with a limit of 2, one job working and five queued, one more worker
                // starts.
                if (WorkersAtMax() || compressionJobQueue.Count <= 0)
                {
                    managerContinue = false;
                    continue;
                }

                var dequedJob = DequeueFileCompressionJob();
                SpinUpWorkerInThread(dequedJob);
            }
            managerStatus = FileCompressionManagerStatus.Idle;
        }

        /// <summary>
        /// The worker limit counts started jobs until their completion callback removes them.
        /// </summary>
        bool WorkersAtMax()
        {
            return (workingCompressionJobs != null && workingCompressionJobs.Count >= maxWorkerThreads);
        }

        /// <summary>
        /// Private method for getting a worker to begin in a low priority thread on a background thread
        /// </summary>
        /// <param name="job">The job to process on the worker thread</param>
        private void SpinUpWorkerInThread(FileCompressionJob job)
        {
            if (job == null)
            {
                Logger.Log(LogLevel.Trace, ResourceStrings.GetString(1006291397));
                return;
            }
            // Each job sets the priority of its own worker thread.
            var threadPriority = job.WorkerThreadPriority;
            lock (lockingObject)
            {
                // The job is tracked as working before its thread starts, so a fast completion
                // callback can find and remove it.
                workingCompressionJobs.Add(job);
            }
            FileCompressionWorker worker = new FileCompressionWorker(job, HandleFileCompressionWorkerJobComplete, HandleFileCompressionWorkerStatusChange);
            // Uses a dedicated thread per job, not the thread pool.
            var backgroundWorkThread = new Thread(worker.StartWork)
            {
                Priority = threadPriority
            };
            backgroundWorkThread.Start();
        }

        private void NotifyWorkCompleted()
        {
            notifyWorkComplete?.Invoke();
        }

        private void NotifyJobComplete(FileCompressionJob job)
        {
            notifyJobComplete?.Invoke(job);
        }
    }
}
