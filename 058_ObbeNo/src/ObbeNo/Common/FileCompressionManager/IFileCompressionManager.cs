namespace PoweredBy.Common.FileCompressionManager
{
    /// <summary>
    /// Queues compression jobs and runs them on a limited number of workers.
    /// </summary>
    public interface IFileCompressionManager : IDisposable
    {
        void StartFileCompressionManager(int jobCheckIntervalSeconds = 60);

        void AddFileCompressionJob(FileCompressionJob job);

        void AddManyFileCompressJobs(IEnumerable<FileCompressionJob> jobs);

        IEnumerable<FileCompressionJob> GetListOfCompressionJobs();

        FileCompressionManagerStatus GetManagerStatus();
    }

    /// <summary>
    /// Runs one compression job.
    /// </summary>
    public interface IFileCompressionWorker
    {
        FileCompressionJobStatus GetWorkerStatus();

        void StartWork();
    }
}
