/*
 * Defines the Google Vault export settings as two plain property bags.
 * GoogleVaultSettingsExportAdvancedModel holds the tuning options. GoogleVaultSettingsExportModel
 * adds a domain name to the inherited Google settings and exposes the advanced bag through
 * IConfigurationModel. Each property only reads or writes its private backing field, so no value
 * is checked, trimmed or copied in these classes; the attributes carry the localization keys and
 * the required, integer-only and range markers. An unassigned model holds the language defaults: 0
 * for the numbers, false for the flags, null for the strings, the list and AdvancedSettings, and
 * the zero member for the enum.
 */
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain;
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Web.Models.Configuration
{

    public class GoogleVaultSettingsExportAdvancedModel
    {
        private int pollingIntervalInSec;
        private string mailSearchTerm;
        private int concurrentDownloadLimit;
        private string exportTimeZoneForVaultAPI;
        private bool preserveMattersOnComplete;
        private List<NameValueStringPair> specialFolderNames;
        private bool isAutoMessageId;
        private GoogleVaultArchiveDestinationFolderType destinationFolderType;
        private string archiveLabelName;
        private bool useLimitedScopes;

        /// <summary>
        /// LocalizedRange declares 1 to 60 here, but pollingIntervalInSec has no initializer, so a
        /// fresh instance reports 0 until a value is assigned.
        /// </summary>
        [IntegerOnly]
        [LocalizedRange(1, 60)]
        [LocalizedRequired]
        [Localization.Attributes.Localization("Configuration.Export_GoogleVault_PollingInterval_Name", "Configuration.Export_GoogleVault_PollingInterval_Description")]
        public int GoogleVaultPollingInterval
        {
            set
            {
                this.pollingIntervalInSec = value;
            }
            get
            {
                return this.pollingIntervalInSec;
            }
        }
        
            
        /// <summary>
        /// No LocalizedRequired here, so this search term may be left null or empty as far as this
        /// model is concerned.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.Export_GoogleVault_MailSearchTerm_Name", "Configuration.Export_GoogleVault_MailSearchTerm_Description")]
        public string GoogleVaultMailSearchTerm
        {
            set
            {
                this.mailSearchTerm = value;
            }
            get
            {
                return this.mailSearchTerm;
            }
        }

        /// <summary>
        /// LocalizedRange declares 1 to 10, and as with the polling interval, the backing field
        /// starts at 0 until set.
        /// </summary>
        [LocalizedRange(1, 10)]
        [LocalizedRequired]
        [IntegerOnly]
        [Localization.Attributes.Localization("Configuration.Export_GoogleVault_ConcurrentDownloadLimit_Name", "Configuration.Export_GoogleVault_ConcurrentDownloadLimit_Description")]
        public int GoogleVaultConcurrentDownloadLimit
        {
            set
            {
                this.concurrentDownloadLimit = value;
            }
            get
            {
                return this.concurrentDownloadLimit;
            }
        }

        /// <summary>
        /// Kept as free text; nothing in this class checks that the string names a real time zone.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.Export_GoogleVault_ExportTimeZone_Name", "Configuration.Export_GoogleVault_ExportTimeZone_Desc")]
        public string GoogleVaultExportTimeZone
        {
            set
            {
                this.exportTimeZoneForVaultAPI = value;
            }
            get
            {
                return this.exportTimeZoneForVaultAPI;
            }
        }

        [Localization.Attributes.Localization("Configuration.Export_GoogleVault_PreserveMattersOnCompletion_Name", "Configuration.Export_GoogleVault_PreserveMattersOnCompletion_Desc")]
        public bool GoogleVaultPreserveMattersOnCompletion
        {
            set
            {
                this.preserveMattersOnComplete = value;
            }
            get
            {
                return this.preserveMattersOnComplete;
            }
        }

        /// <summary>
        /// Uses the MailArchive localization keys rather than GoogleVault ones, and so do the auto
        /// message id, destination folder type and archive label properties below.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.Export_MailArchive_SpecialFolderNames_Name", "Configuration.Export_MailArchive_SpecialFolderNames_Description")]
        public List<NameValueStringPair> GoogleVaultSpecialFolderNames
        {
            // The setter keeps the caller's list instance, so later changes to that list show
            // through this property, and reading it before any assignment yields null.
            set
            {
                this.specialFolderNames = value;
            }
            get
            {
                return this.specialFolderNames;
            }
        }
        
        [Localization.Attributes.Localization("Configuration.Export_MailArchive_AutoMessageIds_Name", "Configuration.Export_MailArchive_AutoMessageIds_Description")]
        public bool GoogleVaultAutoMessageIds
        {
            set
            {
                this.isAutoMessageId = value;
            }
            get
            {
                return this.isAutoMessageId;
            }
        }
        
        /// <summary>
        /// As an enum, this is never null, and an unset model holds the zero member of
        /// GoogleVaultArchiveDestinationFolderType.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.Export_MailArchive_DestinationFolderType_Name", "Configuration.Export_MailArchive_DestinationFolderType_Description")]
        public GoogleVaultArchiveDestinationFolderType GoogleVaultDestinationFolderType
        {
            set
            {
                this.destinationFolderType = value;
            }
            get
            {
                return this.destinationFolderType;
            }
        }

        /// <summary>
        /// This is the only string property in this class marked LocalizedRequired; the required
        /// markers are otherwise on the two integer settings.
        /// </summary>
        [LocalizedRequired]
        [Localization.Attributes.Localization("Configuration.Export_MailArchive_ArchiveLabel_Name", "Configuration.Export_MailArchive_ArchiveLabel_Description")]
        public string GoogleVaultArchiveLabel
        {
            set
            {
                this.archiveLabelName = value;
            }
            get
            {
                return this.archiveLabelName;
            }
        }

        /// <summary>
        /// Combines the shared Google limited-scopes name key with a description key specific to
        /// export.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.Google_Use_Limited_Scopes_Name", "Configuration.Google_Use_Limited_Scopes_Export_Desc")]
        public bool GoogleMailLimitedScopes
        {
            set
            {
                this.useLimitedScopes = value;
            }
            get
            {
                return this.useLimitedScopes;
            }
        }

    }

    /// <summary>
    /// Export counterpart of GoogleVaultImportModel, with the same DomainName localization keys but
    /// without the Readonly attribute the import model puts on it.
    /// </summary>
    public class GoogleVaultSettingsExportModel : PoweredBy.Domain.ConfigurationModels.GoogleSettingsModel, IConfigurationModel<GoogleVaultSettingsExportAdvancedModel>
    {
        private string domainName;
        private GoogleVaultSettingsExportAdvancedModel advanceSetting;

        [LocalizedRequired]
        [Localization.Attributes.Localization("Configuration.Import_GoogleApps_DomainName_Name", "Configuration.Import_GoogleApps_DomainName_Description")]
        public string DomainName
        {
            set
            {
                this.domainName = value;
            }
            get
            {
                return this.domainName;
            }
        }

        /// <summary>
        /// Returns null until assigned, so code that reads nested options through AdvancedSettings
        /// must set it first.
        /// </summary>
        public GoogleVaultSettingsExportAdvancedModel AdvancedSettings
        {
            get
            {
                return this.advanceSetting;
            }
            set
            {
                this.advanceSetting = value;
            }
        }
    }
}
