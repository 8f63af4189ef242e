/*
 * Connection test outcomes; Success is 0, so an unset value reads as Success.
 */
namespace PoweredBy.MigrationInterface.Models
{
    public enum TestStatus
    {
        Success = 0,

        Failed = 1,

        InProgress = 2,
        
        Warning = 3
    }
}
