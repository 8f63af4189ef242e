/*
 * Carries the GroupWise connection values (server address, user name, password, trusted
 * application name and key), the export platform and the archive processing choice. Each is a
 * settable property bound by its ConfigurationMap key.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class GroupWiseSettings
    {
        /// <summary>
        /// Bound to the shared key MigrationPlatform, not to a GroupWise-prefixed one.
        /// </summary>
        [ConfigurationMap("MigrationPlatform")]
        public MigrationPlatformExport MigrationPlatformExport { get; set; }

        [ConfigurationMap("GroupWiseServerAddress")]
        public string ServerAddress { get; set; }

        [ConfigurationMap("GroupwiseUserName")]
        public string UserName { get; set; }

        [ConfigurationMap("GroupwisePassword")]
        public string Password { get; set; }

        [ConfigurationMap("GroupWiseTrustedAppName")]
        public string TrustedAppName { get; set; }

        [ConfigurationMap("GroupWiseTrustedAppKey")]
        public string TrustedAppKey { get; set; }

        [ConfigurationMap("ArchiveMigration")]
        public ArchiveMigration AccountArchiveProcessing { get; set; }
    }
}
