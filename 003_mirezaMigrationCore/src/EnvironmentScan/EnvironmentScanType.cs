/*
 * Scope of a scan: all users, or only the users selected for migration.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System.ComponentModel;

namespace mireza.Migration.Core.EnvironmentScan
{
    public enum EnvironmentScanType
    {
        [Description("All Users")]
        AllItems,
        [Description("Selected Users")]
        SelectedToMigrateItems,
    }
}
