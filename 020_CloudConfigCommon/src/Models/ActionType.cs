/*
 * Event kinds stored in the Action field of CloudConfigLogsModel.
 */
namespace CloudConfig.Common.Models
{
    public enum ActionType
    {
        MigrationRun,
        MigrationCompleted,
        MigrationError,
        ApplicationRun,
        ApplicationError
    }
}
