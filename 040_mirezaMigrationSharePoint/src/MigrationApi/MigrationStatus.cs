/*
 * Lists the job states reported during a migration run, most with explicit values.
 */
namespace mireza.Migration.SharePoint.MigrationApi
{
    public enum MigrationStatus
    {
        JobCreated = 0,
        JobImportant = 1,
        /// <summary>
        /// Has no explicit value, so it takes 2, one more than JobImportant; with it the values run
        /// from 0 to 14 without a gap.
        /// </summary>
        FinishManifestFileUpload,
        JobError = 3,
        JobLogFileCreate = 4,
        JobPostponed = 5,
        JobProgress = 6,
        JobQueued = 7,
        JobStart = 8,
        JobWarning = 9,
        JobRestart = 10,
        JobEnd = 11,
        JobFatalError = 12,
        JobCancelled = 13,
        JobDeleted = 14,
    }
}
