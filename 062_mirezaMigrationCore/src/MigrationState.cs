/*
 * Lists per-user migration states; None is the default 0, while UpdateStatus defaults to
 * InProgress.
 */
namespace mireza.Migration.Core
{
    public enum MigrationState
    {
        None,
        InProgress,
        Waiting,
        Warning,
        Success,
        Failed,
        Stopped,
        Purging
    }
}
