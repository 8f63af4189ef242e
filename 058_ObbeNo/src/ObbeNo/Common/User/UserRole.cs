using System.ComponentModel;

namespace PoweredBy.Common.User
{
    /// <summary>
    /// Explicit values start at one, so zero is never a defined member of either enum.
    /// </summary>
    public enum EventSignalR
    {
        MigrationGroups = 1,
        RemoteConnections = 2
    }


    public enum UserRole
    {
        [Description("Super Admin")]
        SuperAdmin = 1,

        [Description("Customer Admin")]
        CustomerAdmin = 2,

        [Description("Project Admin")]
        ProjectAdmin = 3,

        [Description("Configuration Admin")]
        ConfigurationAdmin = 4
    }
}
