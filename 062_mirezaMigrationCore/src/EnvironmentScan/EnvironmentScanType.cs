using System.ComponentModel;

namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// defines the different types of tenant scans that are available
    /// </summary>
    public enum EnvironmentScanType
    {
        /// <summary>
        /// Scan for all items
        /// </summary>
        [Description("All Users")]
        AllItems = 0,

        /// <summary>
        /// The items to migrate only
        /// </summary>
        [Description("Selected Users")]
        SelectedToMigrateItems = 1,
        ChangeMigrationSelection,
        EnvironmentSummary,
        ModifyAndApprove,
        None
    }
}
