/*
 * Holds advanced Google export settings as plain auto-properties. Each one carries a
 * ConfigurationMap key, and the key often differs from the property name, so search for a setting
 * by its key string as well as by its name. The class has no constructor and no logic. Until
 * something assigns them, the bools read false, the ints 0, the strings null, and the EmailApi
 * property its type's default.
 */
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    using PoweredBy.Domain.Attributes;

    public class GoogleAppsExportAdvanced
    {
        #region GoogleDrive

        //Export
        [ConfigurationMap("GoogleMigrateAllDriveItems")]
        public bool MigrateAllDriveItems { get; set; }
        
        [ConfigurationMap("GoogleCheckDomainSharing")]
        public bool CheckDomainSharing { get; set; }

        [ConfigurationMap("GoogleMigrateItemsFromListedUsers")]
        public bool MigrateItemsFromListedUsers { get; set; }

        /// <summary>
        /// The key says PreserveDocumentDate, while the property is spelled PerserveModifiedDate.
        /// Any code that reads this setting must use the property name exactly as written.
        /// </summary>
        [ConfigurationMap("ExportGooglePreserveDocumentDate")]
        public bool PerserveModifiedDate { get; set; }

        /// <summary>
        /// Reads 0 until assigned. GoogleAppsImportAdvanced has its own MaximumResultsPerRequest
        /// under the separate key ImportGoogleDriveMaxItems, so changing one does not change the
        /// other.
        /// </summary>
        [ConfigurationMap("ExportGoogleDriveMaxItems")]
        public int MaximumResultsPerRequest { get; set; }

        [ConfigurationMap("AllowMissingSpecialFolders")]
        public bool AllowMissingSpecialFolders { get; set; }
        #endregion

        #region users

        //Migrate
        [ConfigurationMap("GoogleDelegates")]
        public bool MigrateAccountDelegates { get; set; }

        [ConfigurationMap("GoogleSignatures")]
        public bool MigrateSignature { get; set; }

        [ConfigurationMap("GoogleForwarding")]
        public bool MigrateForwardingSettings { get; set; }

        [ConfigurationMap("GooglePopSettings")]
        public bool MigratePopSettings { get; set; }

        [ConfigurationMap("GoogleImapSettings")]
        public bool MigrateImapSettings { get; set; }

        [ConfigurationMap("GoogleNicknames")]
        public bool MigrateNicknames { get; set; }

        /// <summary>
        /// Unlike most of its neighbours, this name has no Migrate prefix, although its key follows
        /// the same Google-prefixed pattern.
        /// </summary>
        [ConfigurationMap("GoogleOutOfOffice")]
        public bool OutOfOffice { get; set; }

        [ConfigurationMap("GoogleExportMigrateChats")]
        public bool MigrateChats { get; set; }

        /// <summary>
        /// A plain string that stays null when no value is mapped in, so readers must allow for
        /// null.
        /// </summary>
        [ConfigurationMap("GoogleExportChatsLabel")]
        public string ChatsLabel { get; set; }

        /// <summary>
        /// The type is written with its full mireza.Migration.Core name because this file has no
        /// using directive for that namespace.
        /// </summary>
        [ConfigurationMap("GoogleExportEmailApi")]
        public mireza.Migration.Core.GoogleExportEmailApi EmailApi { get; set; }

        [ConfigurationMap("GoogleExportGmailApiFilter")]
        public string GmailApiFilter { get; set; }

        /// <summary>
        /// Here the property name and the key are identical, unlike most settings in the users
        /// region.
        /// </summary>
        [ConfigurationMap("GoogleExportMigrateHangoutLinks")]
        public bool GoogleExportMigrateHangoutLinks { get; set; }

        #endregion

        #region Drive - Export

        /// <summary>
        /// Gets or sets a value indicating whether the google migrates non owned folders contents.
        /// </summary>
        [ConfigurationMap("GoogleMigrateNonOwnedFolderContents")]
        public bool GoogleMigrateNonOwnedFolderContents { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the google migrate orphaned folders.
        /// </summary>
        [ConfigurationMap("GoogleMigrateOrphanedFolders")]
        public bool GoogleMigrateOrphanedFolders { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the google migrate DriveFileComments.
        /// </summary>
        [ConfigurationMap("GoogleExportDriveFileComments")]
        public bool GoogleExportDriveFileComments { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the google migrate DriveFileComments  max items.
        /// </summary>
        [ConfigurationMap("GoogleExportDriveCommentsMaxItems")]
        public int GoogleExportDriveCommentsMaxItems { get; set; }

        /// <summary>
        /// Shares its property name with GoogleAppsImportAdvanced.GoogleMailLimitedScopes but reads
        /// a different key, GoogleExportMailLimitedScopes, so export and import are set
        /// independently.
        /// </summary>
        [ConfigurationMap("GoogleExportMailLimitedScopes")]
        public bool GoogleMailLimitedScopes { get; set; }

        [ConfigurationMap("GoogleExportStripTestDomain")]
        public bool GoogleExportStripTestDomain { get; set; }

        /// <summary>
        /// Reads false until assigned, like every bool in this class.
        /// </summary>
        [ConfigurationMap("GoogleIgnoreSharedDriveFileAcls")]
        public bool GoogleIgnoreSharedDriveFileAcls { get; set; }

        #endregion
    }
}
