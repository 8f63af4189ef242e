/*
 * Severity levels whose underlying values rise from Info to Error, so numeric comparisons rank
 * Error highest.
 */
namespace mireza.Migration.Google.DriveReadiness
{
    public enum DriveReadinessSeverity
    {
        Info,
        Warning,
        Error
    }
}
