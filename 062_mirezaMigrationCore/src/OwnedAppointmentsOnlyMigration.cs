/*
 * Lists which appointments to migrate, numbered 0 to 2 by position with display text; All is the
 * default 0.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum OwnedAppointmentsOnlyMigration
    {
        [Description("All Appointments")] All,
        [Description("Owned Appointments Only")] OwnedAppointmentsOnly,
        [Description("Owned and External Appointments")] OwnedAppointmentsAndExternal
    }
}
