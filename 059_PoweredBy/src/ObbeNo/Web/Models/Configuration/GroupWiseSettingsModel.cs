/*
 * Defines the GroupWise connection settings and their advanced migration options as two property
 * bags. GroupWiseSettingsModel holds the server address, credentials, trusted-application name and
 * key, version and archive handling, and exposes a GroupWiseSettingsAdvancedModel through
 * IConfigurationModel. Unlike the Google and hosted Exchange models, it derives from no base
 * settings class. Every property simply stores and returns a private field, so no value is
 * checked, trimmed or copied inside these classes. Attributes supply the localization keys and, on
 * some members, required, integer-only or range markers, whose effect is defined by the attribute
 * classes themselves.
 */
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain;
using PoweredBy.Localization.Attributes;
using PoweredBy.Web.Common;

namespace PoweredBy.Web.Models.Configuration
{
    /// <summary>
    /// Advanced GroupWise options, grouped by area: archive naming, mail export, notes and
    /// calendars, address books and contacts, message content, user settings, and server limits and
    /// ports. No field has an initializer, so a new instance starts with false flags, zero numbers,
    /// null strings and lists, and each enum at its zero member.
    /// </summary>
    public class GroupWiseSettingsAdvancedModel
    {
        /// <summary>
        /// This naming method and the folder name in archiveLabelFolder are stored separately, and
        /// nothing here keeps the two consistent with each other.
        /// </summary>
        private GroupWiseArchiveNaming archiveLabelFolderMethod;
        private string archiveLabelFolder;
        private bool incomingSharedFolders;
        private MessageExportMethod mailExportMethod;
        private bool migrateGroupwiseNotesFolder;
        /// <summary>
        /// Read and written only through the MigrateAppointmentsFromMailAttachments property.
        /// </summary>
        private bool migrateGroupwiseAppointmentFromNotesFolder;
        private bool incomingSharedCalendars;
        private AddressBookMigration addressBookProcessing;
        private bool incomingSharedAddressBooks;
        private LanguagePreference contactExtractionLanguage;
        /// <summary>
        /// Both exclusion lists start null and are held by reference, with no copy made on
        /// assignment.
        /// </summary>
        private List<string> excludedFrequentContactAddresses;
        private List<string> excludedSyncAddresses;
        private bool migrateAllGroupMembers;
        private SystemAddressBookSyncType systemAddressBookSyncType;
        private bool migrateCategoryLabels;
        private bool plainTextOnly;
        private bool useExpandedRecipients;
        private bool migrateSignatures;
        private bool migrateRulesFilters;
        private bool migrateAccountDelegation;
        private bool migrateServerMimeGeneration;
        /// <summary>
        /// These three numbers are the only integer settings in this class, and each carries
        /// IntegerOnly and an argument-less LocalizedRange.
        /// </summary>
        private int maxSizeOverallAttachment;
        private bool maintainCabinetNameInFolderHierarchy;
        private int serverPort;
        private int adminPort;

        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_ArchiveLabelFolderMethod_Name", "Configuration.GroupWiseSettings_ArchiveLabelFolderMethod_Description")]
        public GroupWiseArchiveNaming ArchiveLabelFolderMethod
        {
            set
            {
                this.archiveLabelFolderMethod = value;
            }
            get
            {
                return this.archiveLabelFolderMethod;
            }
        }

        /// <summary>
        /// A plain string with no required marker, so it may stay null even when an archive naming
        /// method is chosen.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_ArchiveLabelFolder_Name", "Configuration.GroupWiseSettings_ArchiveLabelFolder_Description")]
        public string ArchiveLabelFolder
        {
            set
            {
                this.archiveLabelFolder = value;
            }
            get
            {
                return this.archiveLabelFolder;
            }
        }

        /// <summary>
        /// This is one of three independent IncomingShared flags, with calendars and address books
        /// being the others. Setting one does not change the other two.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_IncomingSharedFolders_Name", "Configuration.GroupWiseSettings_IncomingSharedFolders_Description")]
        public bool IncomingSharedFolders
        {
            set
            {
                this.incomingSharedFolders = value;
            }
            get
            {
                return this.incomingSharedFolders;
            }
        }

        /// <summary>
        /// The property has the same name as its MessageExportMethod enum type; C# resolves each
        /// use by context, so the type name must not be changed without renaming the property as
        /// well.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_MessageExportMethod_Name", "Configuration.GroupWiseSettings_MessageExportMethod_Description")]
        public MessageExportMethod MessageExportMethod
        {
            set
            {
                this.mailExportMethod = value;
            }
            get
            {
                return this.mailExportMethod;
            }
        }

        /// <summary>
        /// Backed by migrateGroupwiseNotesFolder; it is separate from
        /// MigrateAppointmentsFromMailAttachments, and each flag can be set without the other.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_MigrateNotes_Name", "Configuration.GroupWiseSettings_MigrateNotes_Description")]
        public bool MigrateNotes
        {
            set
            {
                this.migrateGroupwiseNotesFolder = value;
            }
            get
            {
                return this.migrateGroupwiseNotesFolder;
            }
        }

        /// <summary>
        /// The property and field names differ, but the setter and getter touch only
        /// migrateGroupwiseAppointmentFromNotesFolder, so renaming either side must keep the pair
        /// linked.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_MigrateAppointmentsFromMailAttachments_Name", "Configuration.GroupWiseSettings_MigrateAppointmentsFromMailAttachments_Description")]
        public bool MigrateAppointmentsFromMailAttachments
        {
            set
            {
                this.migrateGroupwiseAppointmentFromNotesFolder = value;
            }
            get
            {
                return this.migrateGroupwiseAppointmentFromNotesFolder;
            }
        }

        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_IncomingSharedCalendars_Name", "Configuration.GroupWiseSettings_IncomingSharedCalendars_Description")]
        public bool IncomingSharedCalendars
        {
            set
            {
                this.incomingSharedCalendars = value;
            }
            get
            {
                return this.incomingSharedCalendars;
            }
        }

        /// <summary>
        /// This enum choice and the IncomingSharedAddressBooks flag below are stored independently;
        /// neither is adjusted when the other changes.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_AddressBookProcessing_Name", "Configuration.GroupWiseSettings_AddressBookProcessing_Description")]
        public AddressBookMigration AddressBookProcessing
        {
            set
            {
                this.addressBookProcessing = value;
            }
            get
            {
                return this.addressBookProcessing;
            }
        }

        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_IncomingSharedAddressBooks_Name", "Configuration.GroupWiseSettings_IncomingSharedAddressBooks_Description")]
        public bool IncomingSharedAddressBooks
        {
            set
            {
                this.incomingSharedAddressBooks = value;
            }
            get
            {
                return this.incomingSharedAddressBooks;
            }
        }

        /// <summary>
        /// As an enum, this is never null, and an unset model holds the zero member of
        /// LanguagePreference.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_ContactExtractionLanguage_Name", "Configuration.GroupWiseSettings_ContactExtractionLanguage_Description")]
        public LanguagePreference ContactExtractionLanguage
        {
            set
            {
                this.contactExtractionLanguage = value;
            }
            get
            {
                return this.contactExtractionLanguage;
            }
        }

        /// <summary>
        /// Setter and getter pass the same list reference through, so edits made to the caller's
        /// list after assignment are visible here. Code that enumerates it must allow for null
        /// before any assignment.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_ExcludedFrequentContactAddresses_Name", "Configuration.GroupWiseSettings_ExcludedFrequentContactAddresses_Description")]
        public List<string> ExcludedFrequentContactAddresses
        {
            set
            {
                this.excludedFrequentContactAddresses = value;
            }
            get
            {
                return this.excludedFrequentContactAddresses;
            }
        }

        /// <summary>
        /// Held by reference like ExcludedFrequentContactAddresses; the two lists are separate and
        /// may hold overlapping addresses without any check here.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_ExcludedSyncAddresses_Name", "Configuration.GroupWiseSettings_ExcludedSyncAddresses_Description")]
        public List<string> ExcludedSyncAddresses
        {
            set
            {
                this.excludedSyncAddresses = value;
            }
            get
            {
                return this.excludedSyncAddresses;
            }
        }

        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_MigrateAllGroupMembers_Name", "Configuration.GroupWiseSettings_MigrateAllGroupMembers_Description")]
        public bool MigrateAllGroupMembers
        {
            set
            {
                this.migrateAllGroupMembers = value;
            }
            get
            {
                return this.migrateAllGroupMembers;
            }
        }

        /// <summary>
        /// Like MessageExportMethod, this property shares its name with its enum type, and an unset
        /// instance holds that enum's zero member.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_SystemAddressBookSyncType_Name", "Configuration.GroupWiseSettings_SystemAddressBookSyncType_Description")]
        public SystemAddressBookSyncType SystemAddressBookSyncType
        {
            set
            {
                this.systemAddressBookSyncType = value;
            }
            get
            {
                return this.systemAddressBookSyncType;
            }
        }
        
        /// <summary>
        /// Backed by migrateCategoryLabels, even though the property name drops the Migrate prefix.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_CategoryLabels_Name", "Configuration.GroupWiseSettings_CategoryLabels_Description")]
        public bool CategoryLabels
        {
            set
            {
                this.migrateCategoryLabels = value;
            }
            get
            {
                return this.migrateCategoryLabels;
            }
        }

        /// <summary>
        /// PlainTextOnly and UseExpandedRecipients are stored independently, and no combination of
        /// the two is rejected here.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_PlainTextOnly_Name", "Configuration.GroupWiseSettings_PlainTextOnly_Description")]
        public bool PlainTextOnly
        {
            set
            {
                this.plainTextOnly = value;
            }
            get
            {
                return this.plainTextOnly;
            }
        }

        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_UseExpandedRecipients_Name", "Configuration.GroupWiseSettings_UseExpandedRecipients_Description")]
        public bool UseExpandedRecipients
        {
            set
            {
                this.useExpandedRecipients = value;
            }
            get
            {
                return this.useExpandedRecipients;
            }
        }

        /// <summary>
        /// The singular property name maps to the plural field migrateSignatures; there is only one
        /// flag for signatures.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_MigrateSignature_Name", "Configuration.GroupWiseSettings_MigrateSignature_Description")]
        public bool MigrateSignature
        {
            set
            {
                this.migrateSignatures = value;
            }
            get
            {
                return this.migrateSignatures;
            }
        }

        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_MigrateRulesFilters_Name", "Configuration.GroupWiseSettings_MigrateRulesFilters_Description")]
        public bool MigrateRulesFilters
        {
            set
            {
                this.migrateRulesFilters = value;
            }
            get
            {
                return this.migrateRulesFilters;
            }
        }

        /// <summary>
        /// Like the other Migrate flags, this starts false, so delegation is off in any instance
        /// that never sets it.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_MigrateAccountDelegation_Name", "Configuration.GroupWiseSettings_MigrateAccountDelegation_Description")]
        public bool MigrateAccountDelegation
        {
            set
            {
                this.migrateAccountDelegation = value;
            }
            get
            {
                return this.migrateAccountDelegation;
            }
        }

        /// <summary>
        /// Backed by migrateServerMimeGeneration. Its name key uses the GroupWiseSetting_ prefix,
        /// while its description key uses GroupWiseSettings_, which is the same split seen on the
        /// remaining properties of this class.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSetting_ServerMimeGenerationName_Name", "Configuration.GroupWiseSettings_ServerMimeGenerationName_Description")]
        public bool GroupWiseServerMimeGeneration
        {
            set
            {
                this.migrateServerMimeGeneration = value;
            }
            get
            {
                return this.migrateServerMimeGeneration;
            }
        }

        /// <summary>
        /// LocalizedRange is applied with no arguments, so no bounds for this size are written in
        /// this model, and the field holds 0 until assigned.
        /// </summary>
        [IntegerOnly]
        [LocalizedRange]
        [Localization.Attributes.Localization("Configuration.GroupWiseSetting_GroupWiseMaxOverallAttachmentSize_Name", "Configuration.GroupWiseSettings_GroupWiseMaxOverallAttachmentSize_Description")]
        public int GroupWiseMaxOverallAttachmentSize
        {
            set
            {
                this.maxSizeOverallAttachment = value;
            }
            get
            {
                return this.maxSizeOverallAttachment;
            }
        }
        
        /// <summary>
        /// A flag that affects only folder hierarchy naming; it is not linked to
        /// ArchiveLabelFolderMethod or ArchiveLabelFolder in this class.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSetting_GroupWiseMaintainCabinetNameInFolderHierarchy_Name", "Configuration.GroupWiseSettings_GroupWiseMaintainCabinetNameInFolderHierarchy_Description")]
        public bool GroupWiseMaintainCabinetNameInFolderHierarchy
        {
            set
            {
                this.maintainCabinetNameInFolderHierarchy = value;
            }
            get
            {
                return this.maintainCabinetNameInFolderHierarchy;
            }
        }

        /// <summary>
        /// Separate from GroupWiseAdminPort. Both ports start at 0, and no default port is
        /// substituted here when none is set.
        /// </summary>
        [IntegerOnly]
        [LocalizedRange]
        [Localization.Attributes.Localization("Configuration.GroupWiseSetting_GroupWiseServerPort_Name", "Configuration.GroupWiseSettings_GroupWiseServerPort_Description")]
        public int GroupWiseServerPort
        {
            set
            {
                this.serverPort = value;
            }
            get
            {
                return this.serverPort;
            }
        }

        /// <summary>
        /// Carries the same argument-less range and integer-only markers as GroupWiseServerPort,
        /// and it is stored independently of it.
        /// </summary>
        [IntegerOnly]
        [LocalizedRange]
        [Localization.Attributes.Localization("Configuration.GroupWiseSetting_GroupWiseAdminPort_Name", "Configuration.GroupWiseSettings_GroupWiseAdminPort_Description")]
        public int GroupWiseAdminPort
        {
            set
            {
                this.adminPort = value;
            }
            get
            {
                return this.adminPort;
            }
        }

    }


    /// <summary>
    /// Connection-level GroupWise settings, with the advanced options kept in a separate object
    /// that starts null until AdvancedSettings is assigned.
    /// </summary>
    public class GroupWiseSettingsModel : IConfigurationModel<GroupWiseSettingsAdvancedModel>
    {
        private GroupWiseVersion groupwiseVersion;
        private string serverAddress;
        private string userName;
        private string password;
        private string trustedAppName;
        private string trustedAppKey;
        private ArchiveMigration accountArchiveProcessing;
        private GroupWiseSettingsAdvancedModel advanceSetting;
        
        /// <summary>
        /// The property shares its name with its GroupWiseVersion enum type. Because it has no
        /// required marker, an unset model reports the enum's zero member.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_ServerAddress_Name", "Configuration.GroupWiseSettings_GroupWiseVersion_Description")]
        public GroupWiseVersion GroupWiseVersion
        {
            set
            {
                this.groupwiseVersion = value;
            }
            get
            {
                return this.groupwiseVersion;
            }
        }

        /// <summary>
        /// ServerAddress is the first of five required string settings, together with the user
        /// name, password, trusted-app name and trusted-app key.
        /// </summary>
        [LocalizedRequired]
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_ServerAddress_Name", "Configuration.GroupWiseSettings_ServerAddress_Description")]
        public string ServerAddress
        {
            set
            {
                this.serverAddress = value;
            }
            get
            {
                return this.serverAddress;
            }
        }

        [LocalizedRequired]
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_UserName_Name", "Configuration.GroupWiseSettings_UserName_Description")]
        public string UserName
        {
            set
            {
                this.userName = value;
            }
            get
            {
                return this.userName;
            }
        }


        /// <summary>
        /// Password and TrustedAppKey are kept exactly as given and returned unchanged; this class
        /// does no encoding or masking.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_Password_Name", "Configuration.GroupWiseSettings_Password_Description")]
        [LocalizedRequired]
        public string Password
        {
            set
            {
                this.password = value;
            }
            get
            {
                return this.password;
            }
        }


        /// <summary>
        /// TrustedAppName and TrustedAppKey are stored separately, and nothing here checks that
        /// they belong together.
        /// </summary>
        [LocalizedRequired]
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_TrustedAppName_Name", "Configuration.GroupWiseSettings_TrustedAppName_Description")]
        public string TrustedAppName
        {
            set
            {
                this.trustedAppName = value;
            }
            get
            {
                return this.trustedAppName;
            }
        }


        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_TrustedAppKey_Name", "Configuration.GroupWiseSettings_TrustedAppKey_Description")]
        [LocalizedRequired]
        public string TrustedAppKey
        {
            set
            {
                this.trustedAppKey = value;
            }
            get
            {
                return this.trustedAppKey;
            }
        }

        /// <summary>
        /// Marked required, but as an enum it is never null, so an unassigned model still holds the
        /// zero member of ArchiveMigration.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.GroupWiseSettings_AccountArchiveProcessing_Name", "Configuration.GroupWiseSettings_AccountArchiveProcessing_Description")]
        [LocalizedRequired]
        public ArchiveMigration AccountArchiveProcessing
        {
            set
            {
                this.accountArchiveProcessing = value;
            }
            get
            {
                return this.accountArchiveProcessing;
            }
        }

        /// <summary>
        /// Returns null until assigned, so callers must create and set the advanced model before
        /// reading any of its options.
        /// </summary>
        public GroupWiseSettingsAdvancedModel AdvancedSettings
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
