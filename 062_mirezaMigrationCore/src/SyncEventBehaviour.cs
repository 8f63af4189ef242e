/*
 * Lists appointment fanout choices with explicit values 0 to 2 and display text; PreventFanout is
 * 0, so the default prevents fanout.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum SyncEventBehaviour
    {
        [Description("Prevent Appointment Fanout")]
        PreventFanout = 0,

        [Description("Enable Appointment Fanout")]
        EnableFanout = 1,

        [Description("Enable Appointment Fanout for Internal Appointments")]
        EnableInternalFanout = 2
    }
}
