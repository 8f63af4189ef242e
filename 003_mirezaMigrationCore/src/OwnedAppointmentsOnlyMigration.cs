/*
 * Which appointments migrate: all of them, only owned ones, or owned plus external ones. All is 0,
 * so it is the default.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum OwnedAppointmentsOnlyMigration
    {
        [Description("All Appointments")]
        All,
        [Description("Owned Appointments Only")]
        OwnedAppointmentsOnly,
        [Description("Owned and External Appointments")]
        OwnedAppointmentsAndExternal,
    }
}
