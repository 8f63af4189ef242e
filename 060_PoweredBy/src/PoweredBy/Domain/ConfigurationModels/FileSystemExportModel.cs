/*
 * Defines the file-system export settings and an empty advanced-settings class that fills the type
 * argument of IConfigurationModel. The main model is a set of field-backed properties with no
 * logic of their own. Attributes attach localization keys and place one option under
 * ActiveDirectoryOptions and four under DocumentOptions. Nothing is initialized, so a new instance
 * has every flag false, the sharing type at its enum default, and null for both the
 * excluded-accounts list and AdvancedSettings.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using System.Collections.Generic;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Has no members; it serves as the type argument for the model below, so AdvancedSettings on
    /// the export model carries no options.
    /// </summary>
    public class FileSystemExportAdvancedModel
    {
    }

    public class FileSystemExportModel : IConfigurationModel<FileSystemExportAdvancedModel>
    {
        private bool documentsResolveAdEmailAddresses;
        private bool documentsTopLevelFolder;
        private DocumentEmailSharingType documentSharingType;
        private List<string> documentsExcludedADAccounts;
        private bool documentsSetMigratingUserAsOwner;
        private FileSystemExportAdvancedModel advancedSettings;

        /// <summary>
        /// Does no setup, so every default comes from the field types alone.
        /// </summary>
        public FileSystemExportModel()
        {
        }
        [PoweredBy.Localization.Attributes.Localization("Configuration.Export_FileSystem_ResolveAdEmail_Name", "Configuration.Export_FileSystem_ResolveAdEmail_Description")]
        [SettingsSection("ActiveDirectoryOptions")]
        public bool DocumentsResolveAdEmailAddresses
        {
            get { return documentsResolveAdEmailAddresses; }
            set { documentsResolveAdEmailAddresses = value; }
        }
        
        [PoweredBy.Localization.Attributes.Localization("Configuration.Export_FileSystem_Migrate_Top_Level_Folder_Name", "Configuration.Export_FileSystem_Migrate_Top_Level_Folder_Description")]
        [SettingsSection("DocumentOptions")]
        public bool DocumentsTopLevelFolder
        {
            get { return documentsTopLevelFolder; }
            set { documentsTopLevelFolder = value; }
        }
        
        [PoweredBy.Localization.Attributes.Localization("Configuration.Export_FileSystem_SharingType_Name", "Configuration.Export_FileSystem_SharingType_Description")]
        [SettingsSection("DocumentOptions")]
        public DocumentEmailSharingType DocumentSharingType
        {
            get { return documentSharingType; }
            set { documentSharingType = value; }
        }

        /// <summary>
        /// Null until assigned, so code that reads it must handle a missing list as well as an
        /// empty one.
        /// </summary>
        [PoweredBy.Localization.Attributes.Localization("Configuration.Export_FileSystem_DocumentsExcluded_Name", "Configuration.Export_FileSystem_DocumentsExcluded_Description")]
        [SettingsSection("DocumentOptions")]
        public List<string> DocumentsExcludedADAccounts
        {
            get { return documentsExcludedADAccounts; }
            set { documentsExcludedADAccounts = value; }
        }

        [PoweredBy.Localization.Attributes.Localization("Configuration.Export_FileSystem_SetMigratingUserAsOwner_Name", "Configuration.Export_FileSystem_SetMigratingUserAsOwner_Description")]
        [SettingsSection("DocumentOptions")]
        public bool DocumentsSetMigratingUserAsOwner
        {
            get { return documentsSetMigratingUserAsOwner; }
            set { documentsSetMigratingUserAsOwner = value; }
        }


        public FileSystemExportAdvancedModel AdvancedSettings
        {
            get { return advancedSettings; }
            set { advancedSettings = value; }
        }
    }
}
