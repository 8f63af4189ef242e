/*
 * Command carrying the inputs for starting a migration: an application name, a check-users-only
 * flag, a key, and configuration and file data as serialized strings.
 */
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class StartMigrationFromDesktopRequest1: ICommand
    {
        public string ApplicationName { get; set; }
        public bool CheckUsersOnly { get; set; }
        public string SerializedConfigurationData { get; set; }
        public string Key { get; set; }
        public string SerializedFilesData { get; set; }
    }
}
