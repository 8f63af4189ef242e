/*
 * Appointment fanout policy: prevent it, enable it, or enable it only for internal appointments.
 * PreventFanout is 0, so it is the default.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum SyncEventBehaviour
    {
        [Description("Prevent Appointment Fanout")]
        PreventFanout,
        [Description("Enable Appointment Fanout")]
        EnableFanout,
        [Description("Enable Appointment Fanout for Internal Appointments")]
        EnableInternalFanout,
    }
}
