using System;
using System.Collections.Generic;
using mireza.Common;
using MigrationReadiness = mireza.Common.MigrationReadiness;
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>
        /// Each setting carries the same attributes: a readiness key with its prefix group,
        /// GlobalSetting, a platform tag where one applies, and a ReportingLayout with a label, a
        /// section and a float sort key. Fractional keys such as 122.1 put a new row between two
        /// existing rows without renumbering them.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_MaxAppointmentAttendees", "Settings_Prefix_Calendar"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Maximum Attendees", "Destination Platform Migration Settings", 209)]
        public int MaxAppointmentAttendees
        {
            get { return cnd; }
            set { cnd = value; }
        }

        /// <summary>
        /// Takes any string. Nothing in this property checks that the value names a real timezone.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_GoogleImportDefaultTimezone", "Settings_Prefix_Calendar"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Default Calendar Timezone", "Destination Platform Migration Settings", 507)]
        public string GoogleImportDefaultTimezone
        {
            get { return cne; }
            set { cne = value; }
        }

        /// <summary>
        /// This is the only setting here tagged Exchange2003, so it belongs to that source platform
        /// alone.
        /// </summary>
        [GlobalSetting,
         Exchange2003,
         ReportingLayout("Prefix Personal Folders", "Source Platform Migration Settings", 156)]
        public bool PrefixPersonalFolders
        {
            get { return cnf; }
            set { cnf = value; }
        }

        /// <summary>
        /// Has a readiness key but no ReportingLayout, so it is checked for readiness but has no
        /// row of its own in the report.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_NonMatchedAddressReplacementBehaviour", "Settings_Prefix_Address_Replacement"),
         GlobalSetting]
        public NonMatchedAddressReplacementBehaviour NonMatchedAddressReplacementBehaviour
        {
            get { return cng; }
            set { cng = value; }
        }

        /// <summary>
        /// The list is stored and returned as the same instance, so changing an item after reading
        /// it also changes the configuration. It can be null if nothing has set it.
        /// </summary>
        [GlobalSetting,
         ReportingLayout("Address Domain Replacements", "Address Replacements", 121)]
        public List<NameValueStringPair> DomainReplacements
        {
            get { return cnh; }
            set { cnh = value; }
        }

        /// <summary>
        /// Shares section "Address Replacements" with DomainReplacements. Its key 122 sits just
        /// after their 121, and DomainReplacementsFromCsvOnly at 122.1 comes right after this row.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_DomainReplacementsFile", "Settings_Prefix_Address_Replacement"),
         GlobalSetting,
         ReportingLayout("Address CSV Replacements (File)", "Address Replacements", 122)]
        public string DomainReplacementsFile
        {
            get { return cni; }
            set { cni = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_DomainReplacementsFromCsvOnly", "Settings_Prefix_Address_Replacement"),
         GlobalSetting,
         ReportingLayout("Replace CSV Addresses Only", "Address Replacements", 122.1f)]
        public bool DomainReplacementsFromCsvOnly
        {
            get { return cnj; }
            set { cnj = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_DomainReplacementEmail", "Settings_Prefix_Domain_Replacement"),
         GlobalSetting,
         ReportingLayout("Domain Replacement Email", "Domain Replacement Types", 123)]
        public bool DomainReplacementEmail
        {
            get { return cnk; }
            set { cnk = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_DomainReplacementAppointment", "Settings_Prefix_Domain_Replacement"),
         GlobalSetting,
         ReportingLayout("Domain Replacement Appointments", "Domain Replacement Types", 124)]
        public bool DomainReplacementAppointment
        {
            get { return cnl; }
            set { cnl = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_DomainReplacementContact", "Settings_Prefix_Domain_Replacement"),
         GlobalSetting,
         ReportingLayout("Domain Replacement Contacts", "Domain Replacement Types", 125)]
        public bool DomainReplacementContact
        {
            get { return cnm; }
            set { cnm = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_DomainReplacementUser", "Settings_Prefix_Domain_Replacement"),
         GlobalSetting,
         ReportingLayout("Domain Replacement User", "Domain Replacement Types", 126)]
        public bool DomainReplacementUser
        {
            get { return cnn; }
            set { cnn = value; }
        }

        /// <summary>
        /// Unlike the other domain replacement switches, this one has a report row but no readiness
        /// key.
        /// </summary>
        [GlobalSetting,
         ReportingLayout("Domain Replacement Document", "Domain Replacement Types", 508)]
        public bool DomainReplacementDocument
        {
            get { return cno; }
            set { cno = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_DomainReplacementTask", "Settings_Prefix_Domain_Replacement"),
         GlobalSetting,
         ReportingLayout("Domain Replacement Tasks", "Domain Replacement Types", 127)]
        public bool DomainReplacementTask
        {
            get { return cnp; }
            set { cnp = value; }
        }

        /// <summary>
        /// Carries no attributes, so anything that gathers settings by the GlobalSetting tag or the
        /// report layout does not pick it up.
        /// </summary>
        public bool DomainReplacementSite
        {
            get { return cnq; }
            set { cnq = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_CreateAddressBookGroups", "Settings_Prefix_Contact"),
         GlobalSetting,
         ReportingLayout("Address Book Groups", "Contact Options", 106)]
        public bool CreateAddressBookGroups
        {
            get { return cnr; }
            set { cnr = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_AutoRestartCrashedUsers", "Settings_Prefix_System"),
         GlobalSetting,
         ReportingLayout("Auto Restart Crashed Users", "Other Options", 509)]
        public bool AutoRestartCrashedUsers
        {
            get { return cns; }
            set { cns = value; }
        }

        /// <summary>
        /// Key 595.1 places this row near the end of "General Settings", far after the trace and
        /// storage rows with keys 3 to 8.
        /// </summary>
        [GlobalSetting,
         ReportingLayout("Force Failed Items", "General Settings", 595.1f)]
        public bool ForceFailedItemsIfAny
        {
            get { return cnt; }
            set { cnt = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_AppointmentPrivacy", "Settings_Prefix_Calendar"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Appointment Privacy", "Destination Platform Migration Settings", 510)]
        public AppointmentPrivacy AppointmentPrivacy
        {
            get { return cnu; }
            set { cnu = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_ForceAppointmentAcceptance", "Settings_Prefix_Calendar"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Force Appointment Acceptance", "Destination Platform Migration Settings", 211)]
        public bool ForceAppointmentAcceptance
        {
            get { return cnv; }
            set { cnv = value; }
        }

        /// <summary>
        /// Has the same report key, 211, as ForceAppointmentAcceptance. With equal keys, the order
        /// of these two rows depends on how the report sorts ties.
        /// </summary>
        [GlobalSetting, GoogleApps,
         ReportingLayout("Force Appointment Busy Status", "Destination Platform Migration Settings", 211)]
        public bool ForceBusyStatus
        {
            get { return cnw; }
            set { cnw = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_GoogleEmailMigrationDelay", "Settings_Prefix_Email"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Email Migration Delay", "Email Options", 511)]
        public int GoogleEmailMigrationDelay
        {
            get { return cnx; }
            set { cnx = value; }
        }

        /// <summary>
        /// Reads and writes field bzm, which is out of the cn/co/cp sequence used by its
        /// neighbours. Keep that pairing if the fields are renamed.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_GoogleEmailImportThreadCount", "Settings_Prefix_Email"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Gmail API Thread Count", "Email Options", 511.1f)]
        public int GoogleEmailImportThreadCount
        {
            get { return bzm; }
            set { bzm = value; }
        }

        /// <summary>
        /// The export and import scopes settings share the label "Use Limited Scopes" and the key
        /// 511.1, and GoogleEmailImportThreadCount has that key too. In the report they differ only
        /// by position and value.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_GoogleExportMailLimitedScopes", "Settings_Prefix_Email"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Use Limited Scopes", "Email Options", 511.1f)]
        public bool GoogleExportMailLimitedScopes
        {
            get { return cny; }
            set { cny = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_GoogleImportMailLimitedScopes", "Settings_Prefix_Email"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Use Limited Scopes", "Email Options", 511.1f)]
        public bool GoogleImportMailLimitedScopes
        {
            get { return cnz; }
            set { cnz = value; }
        }

        /// <summary>
        /// Its readiness prefix is Email, but its report row is in "Destination Platform Migration
        /// Settings" rather than "Email Options".
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_EmailMaxBatchCount", "Settings_Prefix_Email"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Email Max Batch Count", "Destination Platform Migration Settings", 512)]
        public int EmailMaxBatchCount
        {
            get { return coa; }
            set { coa = value; }
        }

        [GlobalSetting, GroupWise,
         ReportingLayout("Account/Archive Processing", "Source Platform Migration Settings", 138)]
        public ArchiveMigration ArchiveMigration
        {
            get { return cob; }
            set { cob = value; }
        }

        [GlobalSetting, GroupWise,
         ReportingLayout("Address Book Processing", "Source Platform Migration Settings", 139)]
        public AddressBookMigration AddressBookMigration
        {
            get { return _groupWiseAddressBookMigration; }
            set { _groupWiseAddressBookMigration = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_RecordAllResults", "Settings_Prefix_Reporting"),
         GlobalSetting,
         ReportingLayout("Record All Results", "Output Options", 513)]
        public bool RecordAllResults
        {
            get { return cod; }
            set { cod = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_RecordDocumentIds", "Settings_Prefix_Reporting"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Record Document Mappings", "Output Options", 514)]
        public bool RecordDocumentIds
        {
            get { return coe; }
            set { coe = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_IncludeDocumentMappingsInReport", "Settings_Prefix_Reporting"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Include Document Mappings", "Output Options", 514.5f)]
        public bool IncludeDocumentMappingsInReport
        {
            get { return cof; }
            set { cof = value; }
        }

        /// <summary>
        /// Has no report row. Like DomainReplacements, the list instance is shared with callers and
        /// may be null.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_ResultReplacements", "Settings_Prefix_Reporting"),
         GlobalSetting]
        public List<NameValueStringPair> ResultReplacements
        {
            get { return cog; }
            set { cog = value; }
        }

        /// <summary>
        /// Keys 8 to 10 sort the proxy rows inside "Proxy Settings".
        /// MemoryUsageMinimumAvailableMemoryInMBytes also uses 8, but in a different section.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_DefaultProxy", "Settings_Prefix_Proxy"),
         GlobalSetting,
         ReportingLayout("Proxy Type", "Proxy Settings", 8)]
        public ProxyType DefaultProxy
        {
            get { return coh; }
            set { coh = value; }
        }

        /// <summary>
        /// Sanitize = true marks the address for masking wherever the GlobalSetting handling
        /// applies sanitizing.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_ProxyAddress", "Settings_Prefix_Proxy"),
         GlobalSetting(Sanitize = true),
         ReportingLayout("Proxy Address", "Proxy Settings", 9)]
        public string ProxyAddress
        {
            get { return coi; }
            set { coi = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_ProxyUserName", "Settings_Prefix_Proxy"),
         GlobalSetting(Sanitize = true),
         ReportingLayout("Proxy Username", "Proxy Settings", 10)]
        public string ProxyUserName
        {
            get { return _proxyUserName; }
            set { _proxyUserName = value; }
        }

        /// <summary>
        /// The only setting with Encrypt = true. It has no ReportingLayout, so the password never
        /// gets a report row, and it is also marked for sanitizing.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_ProxyPassword", "Settings_Prefix_Proxy"),
         GlobalSetting(Encrypt = true, Sanitize = true)]
        public string ProxyPassword
        {
            get { return _proxyPassword; }
            set { _proxyPassword = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_MigrateSharedCalendars", "Settings_Prefix_Calendar"),
         GlobalSetting, GroupWise,
         ReportingLayout("Incoming Shared Calendars", "Source Platform Migration Settings", 146)]
        public bool MigrateSharedCalendars
        {
            get { return _migrateSharedCalendars; }
            set { _migrateSharedCalendars = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_MigrateSharedContacts", "Settings_Prefix_Contact"),
         GlobalSetting, GroupWise,
         ReportingLayout("Incoming Shared Address Books", "Source Platform Migration Settings", 148)]
        public bool MigrateSharedContacts
        {
            get { return com; }
            set { com = value; }
        }

        /// <summary>
        /// Key 139.5 sits between Address Book Processing (139) and Archive Label/Folder Method
        /// (140), so the archive name comes before its naming method.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_GroupWiseArchiveName", "Settings_Prefix_Account_Archive"),
         GlobalSetting, GroupWise,
         ReportingLayout("Archive Label/Folder", "Source Platform Migration Settings", 139.5f)]
        public string GroupWiseArchiveName
        {
            get { return con; }
            set { con = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_GroupWiseArchiveNaming", "Settings_Prefix_Account_Archive"),
         GlobalSetting, GroupWise,
         ReportingLayout("Archive Label/Folder Method", "Source Platform Migration Settings", 140)]
        public GroupWiseArchiveNaming GroupWiseArchiveNaming
        {
            get { return _groupWiseArchiveNaming; }
            set { _groupWiseArchiveNaming = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_GroupWiseMigrateAppointmentAttachments", "Settings_Prefix_Calendar"),
         GlobalSetting, GroupWise,
         ReportingLayout("Migrate Appointments from Mail Attachments", "Source Platform Migration Settings", 521)]
        public bool GroupWiseMigrateAppointmentAttachments
        {
            get { return cop; }
            set { cop = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_GroupWiseUseMailExpandedRecipients", "Settings_Prefix_Email"),
         GlobalSetting, GroupWise,
         ReportingLayout("Use Mail Expanded Recipients", "Source Platform Migration Settings", 522)]
        public bool GroupWiseUseMailExpandedRecipients
        {
            get { return coq; }
            set { coq = value; }
        }

        /// <summary>
        /// The key says this group is User, while the neighbouring GroupWise mail settings use
        /// Email. Its report key 522.1 places it after GroupWiseUseMailExpandedRecipients.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_GroupWiseMaxOverallAttachmentSize", "Settings_Prefix_User"),
         GlobalSetting, GroupWise,
         ReportingLayout("Absolute Maximum Attachment Size", "Source Platform Migration Settings", 522.1f)]
        public int GroupWiseMaxOverallAttachmentSize
        {
            get { return cor; }
            set { cor = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_GroupWiseMaintainCabinetNameInFolderHierarchy", "Settings_Prefix_User"),
         GlobalSetting, GroupWise,
         ReportingLayout("Maintain Cabinet Name In Folder Hierarchy", "Source Platform Migration Settings", 522.2f)]
        public bool GroupWiseMaintainCabinetNameInFolderHierarchy
        {
            get { return cos; }
            set { cos = value; }
        }

        /// <summary>
        /// TraceLevel is read from and written to JSON through JsonTraceLevelConverter instead of
        /// the default enum handling. Changing DebugLevel members therefore also affects that
        /// converter's mapping.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_TraceLevel", "Settings_Prefix_System"),
         GlobalSetting,
         ReportingLayout("Trace Level", "General Settings", 5), JsonConverter(typeof(JsonTraceLevelConverter))]
        public DebugLevel TraceLevel
        {
            get { return _debugLevel; }
            set { _debugLevel = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_TraceGoogleWebRequests", "Settings_Prefix_System"),
         GlobalSetting,
         ReportingLayout("Trace Web Requests", "General Settings", 5.1f)]
        public bool TraceGoogleWebRequests
        {
            get { return cou; }
            set { cou = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_TraceMicrosoftGraphWebRequests", "Settings_Prefix_System"),
         GlobalSetting,
         ReportingLayout("Trace Microsoft Graph Web Requests", "General Settings", 5.2f)]
        public bool TraceMicrosoftGraphWebRequests
        {
            get { return cov; }
            set { cov = value; }
        }

        /// <summary>
        /// The readiness attribute is given only a key and no prefix group, unlike most settings
        /// here. Key 3.1 makes this the earliest row in "General Settings".
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_StorageLocation"),
         GlobalSetting,
         ReportingLayout("Storage Location", "General Settings", 3.1f)]
        public StorageLocation StorageLocation
        {
            get { return _storageLocation; }
            set { _storageLocation = value; }
        }

        /// <summary>
        /// Has a report row but no readiness key, so the folder path is reported but not checked
        /// for readiness on its own.
        /// </summary>
        [GlobalSetting,
         ReportingLayout("Storage Location Folder", "General Settings", 4)]
        public string StorageLocationFolder
        {
            get { return cox; }
            set { cox = value; }
        }

        /// <summary>
        /// Keys 205, 205.1 and 207 list CheckUsersExist and CheckServicesEnabled above CreateUsers
        /// in the report, whatever order they appear in here.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_CreateUsers", "Settings_Prefix_User"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Create Users", "Destination Platform Migration Settings", 207)]
        public bool CreateUsers
        {
            get { return coy; }
            set { coy = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_CheckUsersExist", "Settings_Prefix_User"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Check Users Exist", "Destination Platform Migration Settings", 205)]
        public bool CheckUsersExist
        {
            get { return coz; }
            set { coz = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_CheckServicesEnabled", "Settings_Prefix_User"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Check Services Enabled", "Destination Platform Migration Settings", 205.1f)]
        public bool CheckServicesEnabled
        {
            get { return cpa; }
            set { cpa = value; }
        }

        /// <summary>
        /// Carries no attributes, so it is neither gathered as a global setting nor reported.
        /// </summary>
        public string HttpScheme
        {
            get { return cpb; }
            set { cpb = value; }
        }

        /// <summary>
        /// No limit is enforced here. Zero or a negative value is stored as given.
        /// </summary>
        [GlobalSetting,
         ReportingLayout("Maximum User Threads", "General Settings", 6)]
        public int MaxUserThreads
        {
            get { return _userThreadCount; }
            set { _userThreadCount = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_MemoryUsageCheck", "Settings_Prefix_System"),
         GlobalSetting,
         ReportingLayout("Memory Usage Check", "General Settings", 7)]
        public bool MemoryUsageCheck
        {
            get { return cpd; }
            set { cpd = value; }
        }

        /// <summary>
        /// Used alongside MemoryUsageCheck. The unit is megabytes, as the name and label say.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_MemoryUsageMinimumAvailableMemoryInMBytes", "Settings_Prefix_System"),
         GlobalSetting,
         ReportingLayout("Memory Usage Minimum Available Memory (MB)", "General Settings", 8)]
        public int MemoryUsageMinimumAvailableMemoryInMBytes
        {
            get { return cpe; }
            set { cpe = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_AlternateMessageExport", "Settings_Prefix_Account_Archive"),
         GlobalSetting, GroupWise,
         ReportingLayout("Message Export Method", "Source Platform Migration Settings", 149)]
        public MessageExportMethod AlternateMessageExport
        {
            get { return cpf; }
            set { cpf = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_ExportAllGroupMembers", "Settings_Prefix_Contact"),
         GlobalSetting, GroupWise,
         ReportingLayout("Migrate All Group Members", "Source Platform Migration Settings", 150)]
        public bool ExportAllGroupMembers
        {
            get { return cpg; }
            set { cpg = value; }
        }

        /// <summary>
        /// Has the same label, "Migrate All Group Members", as ExportAllGroupMembers. They are told
        /// apart only by the Scalix and GroupWise tags and by their keys, 178 and 150.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_ScalixExportAllGroupMembers", "Settings_Prefix_Migration"),
         GlobalSetting, Scalix,
         ReportingLayout("Migrate All Group Members", "Source Platform Migration Settings", 178)]
        public bool ScalixExportAllGroupMembers
        {
            get { return cph; }
            set { cph = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_PlainTextOnly", "Settings_Prefix_Email"),
         GlobalSetting, GroupWise,
         ReportingLayout("Plain Text Only", "Source Platform Migration Settings", 151)]
        public bool PlainTextOnly
        {
            get { return cpi; }
            set { cpi = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_GroupWiseServerMimeGeneration", "Settings_Prefix_Email"),
         GlobalSetting, GroupWise,
         ReportingLayout("Use Server MIME Generation", "Source Platform Migration Settings", 151.1f)]
        public bool GroupWiseServerMimeGeneration
        {
            get { return cpj; }
            set { cpj = value; }
        }

        /// <summary>
        /// The prefix group is missing from the readiness attribute, as it is for StorageLocation.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Settings_GroupWiseFieldsLanguagePreference"), GlobalSetting, GroupWise,
         ReportingLayout("Contact Extraction Language", "Source Platform Migration Settings", 143)]
        public LanguagePreference GroupWiseFieldsLanguagePreference
        {
            get { return cpk; }
            set { cpk = value; }
        }

        /// <summary>
        /// The readiness key is spelled "Setting_" rather than "Settings_". Lookups by key must use
        /// it exactly as written.
        /// </summary>
        [MigrationReadiness.MigrationReadinessAttribute("Setting_ArchiveInboxEmail", "Settings_Prefix_Email"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Archive Inbox Email", "Destination Platform Migration Settings", 202)]
        public bool ArchiveInboxEmail
        {
            get { return cpl; }
            set { cpl = value; }
        }

        [MigrationReadiness.MigrationReadinessAttribute("Settings_InboxSubFolderLabels", "Settings_Prefix_Email"),
         GlobalSetting, GoogleApps,
         ReportingLayout("Apply Inbox Label to Sub-Folders", "Destination Platform Migration Settings", 527)]
        public bool InboxSubFolderLabels
        {
            get { return cpm; }
            set { cpm = value; }
        }
    }
}
