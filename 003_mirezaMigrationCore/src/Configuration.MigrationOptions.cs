/*
 * Holds one slice of the migration Configuration as public properties, most of them reading and
 * writing a private backing field of the partial class. Attributes tag each setting:
 * GlobalSetting, sometimes with Encrypt or Sanitize; ReportingLayout, giving a label, a group name
 * and a number; and platform markers such as GoogleApps or GroupWise. A few properties are
 * computed rather than stored, so they can report a value other than the last one written:
 * MigrationMethod, DatabasePlatform, UseHybridDb, LegacySyncEventOptions and
 * MigrateOwnedAppointmentsOnly. MigrateOwnedAppointmentsOnly also depends on
 * MigrationPlatformImport, so the order in which the two are set does not matter, but both affect
 * what it reads.
 */
using mireza.Common;
using mireza.Migration.Core.Json;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>
        /// The third ReportingLayout argument is passed as an int here and as a float literal
        /// elsewhere (0F, 2.5F, 122.1F), so a new setting can be given a number between two
        /// existing whole numbers.
        /// </summary>
        [ExchangeWsSetting]
        [ReportingLayout("Provision O365 Groups Timeout Check", "Destination Platform Migration Settings", 226)]
        public int Office365GroupTimeoutCheck { get => bti; set { bti = value; } }

        /// <summary>
        /// Carries no attributes, unlike its neighbours, so it has neither the GlobalSetting tag
        /// nor a reporting label.
        /// </summary>
        public bool ExportOffice365Channels { get => btj; set { btj = value; } }

        [ReportingLayout("Allow Multiple Sources", "General Settings", 0F)]
        [GlobalSetting]
        public bool IsMultipleSourceAllowed { get => btk; set { btk = value; } }

        /// <summary>
        /// Has no setter and always returns PassThrough, so no stored configuration can change the
        /// value it reports.
        /// </summary>
        [ReportingLayout("Migration Method", "General Settings", 2.5F)]
        public MigrationMethod MigrationMethod => MigrationMethod.PassThrough;

        [GlobalSetting]
        public bool IsBoxCMGoApplication { get => btl; set { btl = value; } }

        /// <summary>
        /// A view of MultiServerMigration rather than a stored setting: it has no field of its own.
        /// </summary>
        [GlobalSetting]
        public bool UseHybridDb
        {
            // Reads MultiServerMigration directly, so UseHybridDb follows that property whenever
            // it changes.
            get => MultiServerMigration;
            // The setter discards its value. For example, assigning true while
            // MultiServerMigration is false still reads back false.
            set
            {
            }
        }

        [ReportingLayout("Retain Local Data", "Database", 500F)]
        [GlobalSetting]
        public bool RetainLocalData { get => btm; set { btm = value; } }

        /// <summary>
        /// Marked for encryption and sanitizing, and it has no ReportingLayout, so it is not given
        /// a report label like the plain settings around it.
        /// </summary>
        [GlobalSetting(Encrypt = true, Sanitize = true)]
        public string SqlConnectionString { get => btn; set { btn = value; } }

        [GoogleApps]
        [GlobalSetting]
        [ReportingLayout("Create Sub-Labels", "Destination Platform Migration Settings", 206)]
        public bool CreateAllFolderLabels { get => bto; set { bto = value; } }

        [GlobalSetting]
        [ReportingLayout("All Calendars", "Calendar Options", 101)]
        public bool MigrateAllCalendars { get => btp; set { btp = value; } }

        /// <summary>
        /// The getter and the setter use different conditions, so reading back can differ from what
        /// was written.
        /// </summary>
        [GlobalSetting]
        public bool MigrateOwnedAppointmentsOnly
        {
            // Returns the stored flag only while MigrationPlatformImport equals its enum default.
            // For any other import platform it reads false, even after true was assigned.
            get => MigrationPlatformImport == default(MigrationPlatformImport) && bjj;
            // Stores the value whatever the current import platform is. Setting a non-default
            // platform and then switching back to the default brings the earlier stored flag back.
            set { bjj = value; }
        }

        [ReportingLayout("Message Labels", "Email Options", 134)]
        [GlobalSetting]
        public string MessageLabels { get => btq; set { btq = value; } }

        [GlobalSetting]
        [ReportingLayout("Modify Invalid Messages", "Email Options", 133)]
        public bool ModifyMessages { get => btr; set { btr = value; } }

        [GlobalSetting]
        [ReportingLayout("Shared Calendar Information", "Calendar Options", 102)]
        public bool MigrateCalendarACLs { get => bts; set { bts = value; } }

        [ReportingLayout("Appointment Subject Tag", "Calendar Options", 103)]
        [GlobalSetting]
        public string AppointmentSubjectTag { get => btt; set { btt = value; } }

        [GlobalSetting]
        [ReportingLayout("Prefix Common ID", "Calendar Options", 104)]
        public bool AppointmentCommonUidPrefix { get => btu; set { btu = value; } }

        [ReportingLayout("Common ID Prefix Value", "Calendar Options", 105)]
        [GlobalSetting]
        public string AppointmentCommonUidPrefixValue { get => btv; set { btv = value; } }

        [GlobalSetting]
        [ReportingLayout("Source Migration Platform", "General Settings", 1F)]
        public MigrationPlatformExport MigrationPlatform { get => btw; set { btw = value; } }

        /// <summary>
        /// The Newtonsoft converter handles this enum whenever the configuration is read from or
        /// written to JSON.
        /// </summary>
        [ReportingLayout("Destination Migration Platform", "General Settings", 2F)]
        [JsonConverter(typeof(MigrationPlatformImportConvertor))]
        [GlobalSetting]
        public MigrationPlatformImport MigrationPlatformImport
        {
            // Backing field bji is the value that MigrateOwnedAppointmentsOnly compares with the
            // enum default.
            get => bji;
            set { bji = value; }
        }

        /// <summary>
        /// Fixed at None with no setter and no attributes.
        /// </summary>
        public DatabasePlatform DatabasePlatform => DatabasePlatform.None;

        [MailArchive]
        [ReportingLayout("Archive Type", "Source Platform Migration Settings", 187)]
        [GlobalSetting]
        public FileSystemArchiveFormatType FileSystemArchiveFormatType
        {
            get => btx;
            set { btx = value; }
        }

        [GlobalSetting]
        [ReportingLayout("Migration Folders", "Email Options", 132.5F)]
        public MigrationFolders MigrationFolders
        {
            get => bty;
            set { bty = value; }
        }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Send Individual Contacts", "Destination Platform Migration Settings", 200)]
        public bool UseAlternateContactImport { get => btz; set { btz = value; } }

        [GoogleApps]
        [GlobalSetting]
        [ReportingLayout("Send Individual Events", "Destination Platform Migration Settings", 201)]
        public bool UseAlternateCalendarImport { get => bua; set { bua = value; } }

        [GoogleApps]
        [ReportingLayout("Change Password On Login", "Destination Platform Migration Settings", 204)]
        [GlobalSetting]
        public bool ChangePasswordFirstLogin { get => bub; set { bub = value; } }

        public bool MigrateSystemAddressBook { get => buc; set { buc = value; } }

        [GlobalSetting]
        [ReportingLayout("Migrate Attachments", "Email Options", 131)]
        public bool MigrateAttachments { get => bud; set { bud = value; } }

        /// <summary>
        /// The setter keeps the list reference it is given, so later changes made through the
        /// caller's list show up here.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Excluded Attachment Extensions", "Email Options", 132)]
        public List<string> ExcludedAttachmentExtensions { get => bue; set { bue = value; } }

        /// <summary>
        /// These sync-event settings carry GlobalSetting but no ReportingLayout, so none of them
        /// gets a report label.
        /// </summary>
        [GlobalSetting]
        public bool UseSyncEvent { get => buf; set { buf = value; } }

        [GlobalSetting]
        public SyncEventBehaviour SyncEventBehaviour { get => bug; set { bug = value; } }

        [GlobalSetting]
        public OwnedAppointmentsOnlyMigration OwnedAppointmentsOnlyMigration { get => buh; set { buh = value; } }

        /// <summary>
        /// Always reads false, and its setter ignores the value.
        /// </summary>
        [GlobalSetting]
        public bool LegacySyncEventOptions { get => false; set { } }

        /// <summary>
        /// Holds a list of domains with no report label. The setter stores the reference it
        /// receives.
        /// </summary>
        [GlobalSetting]
        public List<string> InternalAppointmentDomains { get => bui; set { bui = value; } }

        /// <summary>
        /// Email, chat, appointments and documents each have a From and a To date stored in
        /// separate fields. Each setter stores its value alone, and the pairs are not compared
        /// here.
        /// </summary>
        [ReportingLayout("Migrate Email From", "Date Ranges", 107)]
        [GlobalSetting]
        public DateTime EmailFromDate { get => buj; set { buj = value; } }

        [GlobalSetting]
        [ReportingLayout("Migrate Chat Messages From", "Date Ranges", 114)]
        public DateTime ChatMessagesFromDate { get => buk; set { buk = value; } }

        [ReportingLayout("Migrate Appointments/Tasks From", "Date Ranges", 110)]
        [GlobalSetting]
        public DateTime AppointmentsFromDate { get => bul; set { bul = value; } }

        [ReportingLayout("Migrate Files From", "Date Ranges", 112)]
        [GlobalSetting]
        public DateTime DocumentsFromDate { get => bum; set { bum = value; } }

        [ReportingLayout("Migrate Email To", "Date Ranges", 109)]
        [GlobalSetting]
        public DateTime EmailToDate { get => bun; set { bun = value; } }

        [ReportingLayout("Migrate Chat Messages To", "Date Ranges", 115)]
        [GlobalSetting]
        public DateTime ChatMessagesToDate { get => buo; set { buo = value; } }

        [ReportingLayout("Migrate Appointments/Tasks To", "Date Ranges", 111)]
        [GlobalSetting]
        public DateTime AppointmentsToDate { get => bup; set { bup = value; } }

        [GlobalSetting]
        [ReportingLayout("Migrate Files To", "Date Ranges", 113)]
        public DateTime DocumentsToDate { get => buq; set { buq = value; } }

        [GoogleApps]
        [GlobalSetting]
        [ReportingLayout("Explode Message Labels", "Destination Platform Migration Settings", 208)]
        public bool ExplodeLabels { get => bur; set { bur = value; } }

        /// <summary>
        /// Accepts any int, and nothing in this property limits its range.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Maximum Attendees", "Destination Platform Migration Settings", 209)]
        [GoogleApps]
        public int MaxAppointmentAttendees { get => bus; set { bus = value; } }

        /// <summary>
        /// A free-form string with no format check in the setter.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Default Calendar Timezone", "Destination Platform Migration Settings", 507)]
        public string GoogleImportDefaultTimezone { get => but; set { but = value; } }

        [Exchange2003]
        [GlobalSetting]
        [ReportingLayout("Prefix Personal Folders", "Source Platform Migration Settings", 156)]
        public bool PrefixPersonalFolders { get => buu; set { buu = value; } }

        /// <summary>
        /// Has no reporting label, unlike the domain replacement settings that follow it.
        /// </summary>
        [GlobalSetting]
        public NonMatchedAddressReplacementBehaviour NonMatchedAddressReplacementBehaviour { get => buv; set { buv = value; } }

        /// <summary>
        /// A list of name/value string pairs kept by reference. Replacements can also come from the
        /// file named by DomainReplacementsFile.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Address Domain Replacements", "Address Replacements", 121)]
        public List<NameValueStringPair> DomainReplacements { get => buw; set { buw = value; } }

        [GlobalSetting]
        [ReportingLayout("Address CSV Replacements (File)", "Address Replacements", 122)]
        public string DomainReplacementsFile { get => bux; set { bux = value; } }

        /// <summary>
        /// The number 122.1F puts this label between the file setting (122) and
        /// DomainReplacementEmail (123).
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Replace CSV Addresses Only", "Address Replacements", 122.1F)]
        public bool DomainReplacementsFromCsvOnly { get => buy; set { buy = value; } }

        /// <summary>
        /// One independent flag for each item kind: email, appointments, contacts, users,
        /// documents, tasks and sites. The setters store each flag on its own.
        /// </summary>
        [ReportingLayout("Domain Replacement Email", "Domain Replacement Types", 123)]
        [GlobalSetting]
        public bool DomainReplacementEmail { get => buz; set { buz = value; } }

        [GlobalSetting]
        [ReportingLayout("Domain Replacement Appointments", "Domain Replacement Types", 124)]
        public bool DomainReplacementAppointment { get => bva; set { bva = value; } }

        [ReportingLayout("Domain Replacement Contacts", "Domain Replacement Types", 125)]
        [GlobalSetting]
        public bool DomainReplacementContact { get => bvb; set { bvb = value; } }

        [GlobalSetting]
        [ReportingLayout("Domain Replacement User", "Domain Replacement Types", 126)]
        public bool DomainReplacementUser { get => bvc; set { bvc = value; } }

        [ReportingLayout("Domain Replacement Document", "Domain Replacement Types", 508)]
        [GlobalSetting]
        public bool DomainReplacementDocument { get => bvd; set { bvd = value; } }

        [GlobalSetting]
        [ReportingLayout("Domain Replacement Tasks", "Domain Replacement Types", 127)]
        public bool DomainReplacementTask { get => bve; set { bve = value; } }

        [GlobalSetting]
        [ReportingLayout("Domain Replacement Sites", "Domain Replacement Types", 129)]
        public bool DomainReplacementSite { get => bvf; set { bvf = value; } }


        /// <summary>
        /// The Torletra group starts at number .1F, below the include-folders setting numbered 1.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Torletra Enabled", "Torletra Options", .1F)]
        public bool TorletraEnabled { get => bvg; set { bvg = value; } }


        /// <summary>
        /// The three Torletra lists keep the reference assigned to them.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Torletra Include Folders", "Torletra Options", 1)]
        public List<string> TorletraIncludeFolders { get => bvh; set { bvh = value; } }

        [GlobalSetting]
        [ReportingLayout("Torletra Include Categories", "Torletra Options", 2)]
        public List<string> TorletraIncludeCategories { get => bvi; set { bvi = value; } }

        [GlobalSetting]
        [ReportingLayout("Torletra Migration Domains", "Torletra Options", 3)]
        public List<string> TorletraMigrationDomains { get => bvj; set { bvj = value; } }

        [ReportingLayout("Torletra Default Policy Owner SMTP Address", "Torletra Options", 4)]
        [GlobalSetting]
        public string TorletraDefaultPolicyOwnerSmtpAddress { get => bvk; set { bvk = value; } }

        /// <summary>
        /// Stored as a plain GlobalSetting and, unlike TorletraSecret, it has a report label.
        /// </summary>
        [ReportingLayout("Torletra Token ID", "Torletra Options", 5)]
        [GlobalSetting]
        public string TorletraTokenID { get => bvl; set { bvl = value; } }

        /// <summary>
        /// Secret material; it is encrypted and sanitized and has no reporting label, so it never
        /// appears in reports, unlike the other Torletra settings.
        /// </summary>
        [GlobalSetting(Encrypt = true, Sanitize = true)]
        public string TorletraSecret { get => bvm; set { bvm = value; } }

        /// <summary>
        /// Stored without Encrypt or Sanitize flags.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Torletra Organization Public Key", "Torletra Options", 6)]
        public string TorletraOrganizationPublicKey { get => bvn; set { bvn = value; } }

        [ReportingLayout("Migration Uuid", "Torletra Options", 7)]
        [GlobalSetting]
        public string TorletraMigrationUuId { get => bvo; set { bvo = value; } }

        [GlobalSetting]
        [ReportingLayout("Address Book Groups", "Contact Options", 106)]
        public bool CreateAddressBookGroups { get => bvp; set { bvp = value; } }

        /// <summary>
        /// Uses the same group and number, 106, as CreateAddressBookGroups.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Skip Quest Migration Manager System Contacts", "Contact Options", 106)]
        public bool SkipQmmContacts { get => bvq; set { bvq = value; } }

        [GlobalSetting]
        [ReportingLayout("Auto Restart Crashed Users", "Other Options", 509)]
        public bool AutoRestartCrashedUsers { get => bvr; set { bvr = value; } }

        [GlobalSetting]
        [ReportingLayout("Appointment Privacy", "Destination Platform Migration Settings", 510)]
        [GoogleApps]
        public AppointmentPrivacy AppointmentPrivacy { get => bvs; set { bvs = value; } }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Force Appointment Acceptance", "Destination Platform Migration Settings", 211)]
        public bool ForceAppointmentAcceptance { get => bvt; set { bvt = value; } }

        /// <summary>
        /// Accepts any int, and the property applies no range to it.
        /// </summary>
        [GoogleApps]
        [ReportingLayout("Email Migration Delay", "Email Options", 511)]
        [GlobalSetting]
        public int GoogleEmailMigrationDelay { get => bvu; set { bvu = value; } }

        /// <summary>
        /// Backed by bjs, a field with a b-j prefix like bji and bjj rather than the bt/bu/bv
        /// fields used by most of its neighbours.
        /// </summary>
        [GoogleApps]
        [ReportingLayout("Gmail API Thread Count", "Email Options", 511.1F)]
        [GlobalSetting]
        public int GoogleEmailImportThreadCount { get => bjs; set { bjs = value; } }

        /// <summary>
        /// This setting and GoogleImportMailLimitedScopes share the label "Use Limited Scopes" and
        /// the number 511.1F, which GoogleEmailImportThreadCount also uses.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Use Limited Scopes", "Email Options", 511.1F)]
        [GoogleApps]
        public bool GoogleExportMailLimitedScopes { get => bvv; set { bvv = value; } }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Use Limited Scopes", "Email Options", 511.1F)]
        public bool GoogleImportMailLimitedScopes { get => bvw; set { bvw = value; } }

        /// <summary>
        /// Accepts any int, and nothing here checks it against zero or negative values.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Email Max Batch Count", "Destination Platform Migration Settings", 512)]
        public int EmailMaxBatchCount { get => bvx; set { bvx = value; } }

        [GlobalSetting]
        [ReportingLayout("Ignore Folder Resolve Errors", "Source Platform Migration Settings", 157)]
        [Exchange2003]
        public bool IgnoreFolderResolveErrors { get => bvy; set { bvy = value; } }

        /// <summary>
        /// This GroupWise setting and AddressBookMigration below are enum-typed, so their choices
        /// come from those enums.
        /// </summary>
        [GroupWise]
        [ReportingLayout("Account/Archive Processing", "Source Platform Migration Settings", 138)]
        [GlobalSetting]
        public ArchiveMigration ArchiveMigration { get => bvz; set { bvz = value; } }

        [GroupWise]
        [GlobalSetting]
        [ReportingLayout("Address Book Processing", "Source Platform Migration Settings", 139)]
        public AddressBookMigration AddressBookMigration { get => bwa; set { bwa = value; } }

        /// <summary>
        /// The output flags below are separate booleans. None of the setters reads or changes
        /// another flag.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Record All Results", "Output Options", 513)]
        public bool RecordAllResults { get => bwb; set { bwb = value; } }

        [GoogleApps]
        [GlobalSetting]
        [ReportingLayout("Record Document Mappings", "Output Options", 514)]
        public bool RecordDocumentIds { get => bwc; set { bwc = value; } }

        [ReportingLayout("Save Results To Disk", "Output Options", 515)]
        [GlobalSetting]
        public bool SaveResultsToDisk { get => bwd; set { bwd = value; } }

        [GlobalSetting]
        [ReportingLayout("Save Results On Cancel", "Output Options", 516)]
        public bool SaveResultsOnCancel { get => bwe; set { bwe = value; } }

        /// <summary>
        /// Holds name/value pairs with no report label, and the setter stores the list reference it
        /// receives.
        /// </summary>
        [GlobalSetting]
        public List<NameValueStringPair> ResultReplacements { get => bwf; set { bwf = value; } }

        [ReportingLayout("Shared Folders", "Source Platform Migration Settings", 179)]
        [Scalix]
        [GlobalSetting]
        public bool ScalixSharedFolders { get => bwg; set { bwg = value; } }

        /// <summary>
        /// The proxy group uses numbers 8, 9 and 10 for type, address and username, but 518 for
        /// authentication.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Proxy Type", "Proxy Settings", 8)]
        public ProxyType DefaultProxy { get => bwh; set { bwh = value; } }

        [GlobalSetting]
        [ReportingLayout("Proxy Authentication", "Proxy Settings", 518)]
        public AuthenticationMethod ProxyAuthentication { get => bwi; set { bwi = value; } }

        /// <summary>
        /// Sanitize is set without Encrypt, so this value gets only one of the two treatments the
        /// password gets.
        /// </summary>
        [GlobalSetting(Sanitize = true)]
        [ReportingLayout("Proxy Address", "Proxy Settings", 9)]
        public string ProxyAddress { get => bwj; set { bwj = value; } }

        [ReportingLayout("Proxy Username", "Proxy Settings", 10)]
        [GlobalSetting(Sanitize = true)]
        public string ProxyUserName { get => bwk; set { bwk = value; } }

        /// <summary>
        /// Encrypted and sanitized, and it has no ReportingLayout, matching how SqlConnectionString
        /// and TorletraSecret are declared.
        /// </summary>
        [GlobalSetting(Encrypt = true, Sanitize = true)]
        public string ProxyPassword { get => bwl; set { bwl = value; } }

        /// <summary>
        /// A plain flag in the Database report group with number 519.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Sql Clear Before Export", "Database", 519)]
        public bool SqlClearBeforeExport { get => bwm; set { bwm = value; } }

        /// <summary>
        /// These three GroupWise flags are independent and use neighbouring numbers, 146 to 148.
        /// </summary>
        [ReportingLayout("Incoming Shared Folders", "Source Platform Migration Settings", 147)]
        [GroupWise]
        [GlobalSetting]
        public bool MigrateSharedFolders { get => bwn; set { bwn = value; } }

        [ReportingLayout("Incoming Shared Calendars", "Source Platform Migration Settings", 146)]
        [GlobalSetting]
        [GroupWise]
        public bool MigrateSharedCalendars { get => bwo; set { bwo = value; } }

        [GroupWise]
        [ReportingLayout("Incoming Shared Address Books", "Source Platform Migration Settings", 148)]
        [GlobalSetting]
        public bool MigrateSharedContacts { get => bwp; set { bwp = value; } }
    }
}
