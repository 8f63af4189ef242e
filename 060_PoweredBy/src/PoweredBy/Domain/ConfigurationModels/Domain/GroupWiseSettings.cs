/*
 * Holds the basic GroupWise connection values as plain properties, each linked by ConfigurationMap
 * to a configuration key. Apart from the platform value, these are the same GroupwiseAgentSetting
 * keys that ConnectionDetailsGroupWiseModel maps, but without its validation attributes, sections
 * or port values.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class GroupWiseSettings
    {
        /// <summary>
        /// The key is built with nameof on Configuration.MigrationPlatform, so renaming that member
        /// updates this mapping automatically.
        /// </summary>
        [ConfigurationMap(nameof(mireza.Migration.Core.Configuration.MigrationPlatform))]
        public MigrationPlatformExport MigrationPlatformExport { get; set; }
        [ConfigurationMap(GroupwiseAgentSetting.ServerAddressKey)]
        public string ServerAddress { get; set; }
        [ConfigurationMap(GroupwiseAgentSetting.UserNameKey)]
        public string UserName { get; set; }
        [ConfigurationMap(GroupwiseAgentSetting.PasswordKey)]
        public string Password { get; set; }
        [ConfigurationMap(GroupwiseAgentSetting.TrustedAppName)]
        public string TrustedAppName { get; set; }
        [ConfigurationMap(GroupwiseAgentSetting.TrustedAppKey)]
        public string TrustedAppKey { get; set; }
        [ConfigurationMap(GroupwiseAgentSetting.AdminDomainPath)]
        public string AdminDomainPath { get; set; }
        [ConfigurationMap(GroupwiseAgentSetting.Domain)]
        public string Domain { get; set; }
        [ConfigurationMap(GroupwiseAgentSetting.ArchiveMigration)]
        public ArchiveMigration AccountArchiveProcessing { get; set; }
    }
}
