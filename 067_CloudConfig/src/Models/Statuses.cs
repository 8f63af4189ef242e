/*
 * Progress stages. Each one carries a Description attribute holding display text that can be read
 * through System.ComponentModel.
 */
using System.ComponentModel;

namespace CloudConfig.Models
{
    public enum Statuses
    {
        [Description("No actions to perform")]
        NoActions,
        [Description("Checking for actions to perform")]
        CheckActions,
        [Description("Ready to start")]
        ReadyToMigrate,
        [Description("Migration Completed")]
        MigrationCompleted
    }
}
