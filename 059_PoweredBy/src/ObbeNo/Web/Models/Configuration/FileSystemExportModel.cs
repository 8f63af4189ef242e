/*
 * Describes document settings for file-system export: resolving AD email addresses, migrating the
 * top-level folder, the sharing type, excluded AD accounts and setting the migrating user as
 * owner. The advanced settings use FileSystemExportAdvancedModel, which holds no properties. None
 * of these properties carry validation attributes, only localized name and description keys.
 */
using PoweredBy.Localization.Attributes;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace PoweredBy.Web.Models.Configuration
{
    public class FileSystemExportModel : IConfigurationModel<FileSystemExportAdvancedModel>
    {

        #region Public Properties

        [Localization
           (
               "Configuration.Export_FileSystem_ResolveAdEmail_Name",
               "Configuration.Export_FileSystem_ResolveAdEmail_Description"
           )]
        public bool DocumentsResolveAdEmailAddresses
        {
            get;
            set;
        }

        [Localization
           (
               "Configuration.Export_FileSystem_Migrate_Top_Level_Folder_Name",
               "Configuration.Export_FileSystem_Migrate_Top_Level_Folder_Description"
           )]
        public bool DocumentsTopLevelFolder
        {
            get;
            set;
        }

        /// <summary>
        /// The type of this property comes from mireza.Migration.Core rather than from the Web
        /// configuration models.
        /// </summary>
        [Localization
           (
               "Configuration.Export_FileSystem_SharingType_Name",
               "Configuration.Export_FileSystem_SharingType_Description"
           )]
        public mireza.Migration.Core.DocumentEmailSharingType DocumentSharingType
        {
            get;
            set;
        }

        /// <summary>
        /// The list has no initializer, so it is null rather than empty until something assigns it,
        /// and code that reads it should expect null.
        /// </summary>
        [Localization
           (
               "Configuration.Export_FileSystem_DocumentsExcluded_Name",
               "Configuration.Export_FileSystem_DocumentsExcluded_Description"
           )]
        public List<string> DocumentsExcludedADAccounts
        {
            get;
            set;
        }

        [Localization
            (
                "Configuration.Export_FileSystem_SetMigratingUserAsOwner_Name", 
                "Configuration.Export_FileSystem_SetMigratingUserAsOwner_Description"
            )]
        public bool DocumentsSetMigratingUserAsOwner
        {
            get;
            set;
        }

        /// <summary>
        /// Advanced settings
        /// </summary>
        public FileSystemExportAdvancedModel AdvancedSettings {
            
            get;
            set;
        }
        #endregion


    }
}
