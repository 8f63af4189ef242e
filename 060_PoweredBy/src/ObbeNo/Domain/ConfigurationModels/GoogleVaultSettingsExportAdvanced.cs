/*
 * Holds advanced Google Vault export options as plain auto-properties, each tagged with a
 * ConfigurationMap key string. The keys mix GoogleVaultExport, GoogleVaultArchive and GoogleExport
 * prefixes and often differ from the property names, so any lookup by key has to use the attribute
 * text. Only the destination folder type has an initializer; every other property starts at its
 * type's default.
 */
using System.Collections.Generic;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class GoogleVaultSettingsExportAdvanced
    {
        [ConfigurationMap("GoogleVaultExportPollingInterval")]
        public int GoogleVaultPollingInterval { get; set; }

        [ConfigurationMap("GoogleVaultExportMailSearchTerm")]
        public string GoogleVaultMailSearchTerm { get; set; }

        [ConfigurationMap("GoogleVaultExportConcurrentDownloadLimit")]
        public int GoogleVaultConcurrentDownloadLimit { get; set; }

        [ConfigurationMap("GoogleVaultExportTimeZone")]
        public string GoogleVaultExportTimeZone { get; set; }

        [ConfigurationMap("GoogleVaultExportPreserveMattersOnCompletion")]
        public bool GoogleVaultPreserveMattersOnCompletion { get; set; }

        /// <summary>
        /// Stays null until assigned, because no empty list is created here.
        /// </summary>
        [ConfigurationMap("GoogleVaultArchiveSpecialFolderNames")]
        public List<string> GoogleVaultSpecialFolderNames { get; set; }

        [ConfigurationMap("GoogleVaultArchiveAutoMessageIds")]
        public bool GoogleVaultAutoMessageIds { get; set; }

        /// <summary>
        /// Starts as AllOneFolderPerDay, so an instance whose configuration never sets this keeps
        /// that value rather than the enum's zero value.
        /// </summary>
        [ConfigurationMap("GoogleVaultArchiveDestinationFolderType")]
        public GoogleVaultArchiveDestinationFolderType GoogleVaultDestinationFolderType { get; set; } = GoogleVaultArchiveDestinationFolderType.AllOneFolderPerDay;

        [ConfigurationMap("GoogleVaultArchiveLabel")]
        public string GoogleVaultArchiveLabel { get; set; }

        [ConfigurationMap("GoogleExportMailLimitedScopes")]
        public bool GoogleMailLimitedScopes { get; set; }
    }
}
