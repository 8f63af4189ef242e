/*
 * Defines numbered SignalR event groups and four user roles with display labels.
 */
using System.ComponentModel;

namespace PoweredBy.Common.User
{
    public enum EventSignalR
    {
        MigrationGroups = 1,
        RemoteConnections = 2,
        SelectProjectEvents = 3,
        SlavesPage = 4
    }


    /// <summary>
    /// No member is zero, so an unset UserRole holds 0, which matches no named role.
    /// </summary>
    public enum UserRole
    {
        [Description("System Admin")]
        SystemAdmin = 1,

        [Description("Customer Admin")]
        CustomerAdmin = 2,

        [Description("Admin")]
        Admin = 3,

        [Description("User")]
        User = 4
    }
}
