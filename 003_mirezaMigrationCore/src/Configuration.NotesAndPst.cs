/*
 * Holds settings for several source mail platforms, plus general, notification, folder-filter and
 * destination options, as plain get/set properties on the partial Configuration class. Each
 * property reads and writes its own private backing field, with no validation, defaults or side
 * effects. Attributes on each property carry the metadata that other code reads by reflection:
 * GlobalSetting marks it as a global setting, with Encrypt, Sanitize or SerializeAsJson flags on a
 * few. ReportingLayout supplies a label, a section name and a numeric third value. Tags such as
 * GroupWise, LotusNotes, Pst, MailArchive, ExchangeWs and GoogleApps tie a property to a platform.
 */
using mireza.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Provides a unified interface to view all configuration settings used by the migration tool.
    /// </summary>
    public partial class Configuration
    {
        /// <summary>
        /// Pairs with GroupWiseArchiveNaming below. Its third ReportingLayout value, 139.5, sits
        /// numerically just under that property's 140, and fractional values like this fit a
        /// setting between whole-numbered neighbours in a section.
        /// </summary>
        [ReportingLayout("Archive Label/Folder", "Source Platform Migration Settings", 139.5f)]
        [GlobalSetting]
        [GroupWise]
        public string GroupWiseArchiveName { get { return bwq; } set { bwq = value; } }

        /// <summary>
        /// The property has the same name as its enum type, which C# allows. Inside this class the
        /// bare name can resolve to either the type or the property, depending on context.
        /// </summary>
        [GroupWise]
        [ReportingLayout("Archive Label/Folder Method", "Source Platform Migration Settings", 140f)]
        [GlobalSetting]
        public GroupWiseArchiveNaming GroupWiseArchiveNaming { get { return bwr; } set { bwr = value; } }

        /// <summary>
        /// The default is not set here, so an unset value stays whatever the backing field starts
        /// with until loading code assigns it.
        /// </summary>
        [GroupWise]
        [GlobalSetting]
        [ReportingLayout("Migrate Appointments from Mail Attachments", "Source Platform Migration Settings", 521)]
        public bool GroupWiseMigrateAppointmentAttachments { get { return bws; } set { bws = value; } }

        [GroupWise]
        [GlobalSetting]
        [ReportingLayout("Use Mail Expanded Recipients", "Source Platform Migration Settings", 522)]
        public bool GroupWiseUseMailExpandedRecipients { get { return bwt; } set { bwt = value; } }

        /// <summary>
        /// The setter stores any int, including zero or negative values. No unit is stated in this
        /// class, so check the code that reads it before changing how it is populated.
        /// </summary>
        [GroupWise]
        [ReportingLayout("Absolute Maximum Attachment Size", "Source Platform Migration Settings", 522.1f)]
        [GlobalSetting]
        public int GroupWiseMaxOverallAttachmentSize { get { return bwu; } set { bwu = value; } }

        [GroupWise]
        [ReportingLayout("Maintain Cabinet Name In Folder Hierarchy", "Source Platform Migration Settings", 522.2f)]
        [GlobalSetting]
        public bool GroupWiseMaintainCabinetNameInFolderHierarchy { get { return bwv; } set { bwv = value; } }

        /// <summary>
        /// The Newtonsoft.Json JsonConverter attribute makes Json.NET use JsonTraceLevelConverter
        /// in place of the default enum handling whenever this property is serialized or
        /// deserialized.
        /// </summary>
        [GlobalSetting]
        [JsonConverter(typeof(JsonTraceLevelConverter))]
        [ReportingLayout("Trace Level", "General Settings", 5)]
        public DebugLevel TraceLevel { get { return bww; } set { bww = value; } }

        [GlobalSetting]
        [ReportingLayout("Storage Location", "General Settings", 3.1f)]
        public StorageLocation StorageLocation { get { return bwx; } set { bwx = value; } }

        /// <summary>
        /// Stored independently of StorageLocation. Nothing here ties this folder string to the
        /// chosen location, and null or empty strings are kept as given.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Storage Location Folder", "General Settings", 4)]
        public string StorageLocationFolder { get { return bwy; } set { bwy = value; } }

        /// <summary>
        /// Its third value, 207, is higher than CheckUsersExist (205) and CheckServicesEnabled
        /// (205.1), even though it is declared before them.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Create Users", "Destination Platform Migration Settings", 207)]
        [GoogleApps]
        public bool CreateUsers { get { return bwz; } set { bwz = value; } }

        [GoogleApps]
        [ReportingLayout("Check Users Exist", "Destination Platform Migration Settings", 205f)]
        [GlobalSetting]
        public bool CheckUsersExist { get { return bxa; } set { bxa = value; } }

        /// <summary>
        /// Unlike its neighbours in the destination section, this property carries no GoogleApps
        /// tag, so any selection by that tag leaves it out.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Check Services Enabled", "Destination Platform Migration Settings", 205.1f)]
        public bool CheckServicesEnabled { get { return bxb; } set { bxb = value; } }

        /// <summary>
        /// Carries neither GlobalSetting nor ReportingLayout, so any code that picks properties by
        /// those attributes passes over it.
        /// </summary>
        public string HttpScheme { get { return bxc; } set { bxc = value; } }

        /// <summary>
        /// Marked GlobalSetting but has no ReportingLayout, so it has no label, section or ordering
        /// value attached.
        /// </summary>
        [GlobalSetting]
        public string ImportNameFormat { get { return bxd; } set { bxd = value; } }

        /// <summary>
        /// The setter accepts any int, including zero or negative values. No lower or upper bound
        /// on the thread count is enforced here.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Maximum User Threads", "General Settings", 6)]
        public int MaxUserThreads { get { return bxe; } set { bxe = value; } }

        [ReportingLayout("Memory Usage Check", "General Settings", 7)]
        [GlobalSetting]
        public bool MemoryUsageCheck { get { return bxf; } set { bxf = value; } }

        /// <summary>
        /// The label gives the unit as megabytes. The setter stores the value whether or not
        /// MemoryUsageCheck is enabled, and nothing here links the two properties.
        /// </summary>
        [ReportingLayout("Memory Usage Minimum Available Memory (MB)", "General Settings", 8)]
        [GlobalSetting]
        public int MemoryUsageMinimumAvailableMemoryInMBytes { get { return bxg; } set { bxg = value; } }

        /// <summary>
        /// The property name differs from both its type and its label, so search for
        /// MessageExportMethod or the label text as well as this name when tracing its uses.
        /// </summary>
        [ReportingLayout("Message Export Method", "Source Platform Migration Settings", 149f)]
        [GroupWise]
        [GlobalSetting]
        public MessageExportMethod AlternateMessageExport { get { return bxh; } set { bxh = value; } }

        [GlobalSetting]
        [ReportingLayout("Flash Taskbar", "Notification Settings", 523f)]
        public bool FlashTaskbar { get { return bxi; } set { bxi = value; } }

        [ReportingLayout("Play Sound", "Notification Settings", 524)]
        [GlobalSetting]
        public bool PlaySound { get { return bxj; } set { bxj = value; } }

        /// <summary>
        /// Only the file name string is stored. No existence or path check happens here, and null
        /// is accepted.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Wav File Name", "Notification Settings", 525)]
        public string WavFileName { get { return bxk; } set { bxk = value; } }

        /// <summary>
        /// Three properties share the label "Migrate All Group Members": this one,
        /// ScalixExportAllGroupMembers and NotesExportAllGroupMembers. They differ by platform tag
        /// and by their third values of 150, 178 and 165.
        /// </summary>
        [ReportingLayout("Migrate All Group Members", "Source Platform Migration Settings", 150)]
        [GlobalSetting]
        [GroupWise]
        public bool ExportAllGroupMembers { get { return bxl; } set { bxl = value; } }

        [Scalix]
        [GlobalSetting]
        [ReportingLayout("Migrate All Group Members", "Source Platform Migration Settings", 178)]
        public bool ScalixExportAllGroupMembers { get { return bxm; } set { bxm = value; } }

        [ReportingLayout("Plain Text Only", "Source Platform Migration Settings", 151)]
        [GroupWise]
        [GlobalSetting]
        public bool PlainTextOnly { get { return bxn; } set { bxn = value; } }

        /// <summary>
        /// Set independently of PlainTextOnly above. Nothing in this class stops both flags from
        /// being true at the same time.
        /// </summary>
        [ReportingLayout("Use Server MIME Generation", "Source Platform Migration Settings", 151.1f)]
        [GroupWise]
        [GlobalSetting]
        public bool GroupWiseServerMimeGeneration { get { return bxo; } set { bxo = value; } }

        /// <summary>
        /// GroupWise-tagged, but it is placed in the "General Settings" section rather than the
        /// source-platform section used by the other GroupWise properties.
        /// </summary>
        [ReportingLayout("GroupWise Domain Path", "General Settings", 526)]
        [GlobalSetting]
        [GroupWise]
        public string GroupWiseDomainPath { get { return bxp; } set { bxp = value; } }

        [GlobalSetting]
        [ReportingLayout("Contact Extraction Language", "Source Platform Migration Settings", 143)]
        [GroupWise]
        public LanguagePreference GroupWiseFieldsLanguagePreference { get { return bxq; } set { bxq = value; } }

        [GlobalSetting]
        [ReportingLayout("Archive Inbox Email", "Destination Platform Migration Settings", 202)]
        [GoogleApps]
        public bool ArchiveInboxEmail { get { return bxr; } set { bxr = value; } }

        [GlobalSetting]
        [ReportingLayout("Apply Inbox Label to Sub-Folders", "Destination Platform Migration Settings", 527)]
        [GoogleApps]
        public bool InboxSubFolderLabels { get { return bxs; } set { bxs = value; } }

        /// <summary>
        /// The LotusNotes settings from here on mostly use third values between 161 and 171. Some
        /// use values in the 528 to 536 range instead.
        /// </summary>
        [LotusNotes]
        [ReportingLayout("Account/Archive Processing", "Source Platform Migration Settings", 161f)]
        [GlobalSetting]
        public ArchiveMigration NotesArchiveMigration { get { return bxt; } set { bxt = value; } }

        /// <summary>
        /// Three properties share the NotesNameResolution type: this one for email, one for
        /// appointments and one for contacts. Each has its own backing field, so setting one leaves
        /// the others unchanged.
        /// </summary>
        [GlobalSetting]
        [LotusNotes]
        [ReportingLayout("Name Resolution", "Source Platform Migration Settings", 162f)]
        public NotesNameResolution NotesNameResolutionEmail { get { return bxu; } set { bxu = value; } }

        [GlobalSetting]
        [LotusNotes]
        [ReportingLayout("Appointment Name Resolution", "Source Platform Migration Settings", 168f)]
        public NotesNameResolution NotesNameResolutionAppointments { get { return bxv; } set { bxv = value; } }

        /// <summary>
        /// Uses the same label, "Name Resolution", as NotesNameResolutionEmail. Only the third
        /// value (528 against 162) and the property name tell the two apart.
        /// </summary>
        [ReportingLayout("Name Resolution", "Source Platform Migration Settings", 528)]
        [GlobalSetting]
        [LotusNotes]
        public NotesNameResolution NotesNameResolutionContacts { get { return bxw; } set { bxw = value; } }

        [ReportingLayout("Sent Items Destination", "Source Platform Migration Settings", 163f)]
        [LotusNotes]
        [GlobalSetting]
        public NotesSentItemsDestination NotesSentItemsDestination { get { return bxx; } set { bxx = value; } }

        [LotusNotes]
        [GlobalSetting]
        [ReportingLayout("Convert Rtf To Mime", "Source Platform Migration Settings", 529)]
        public bool NotesConvertToMime { get { return bxy; } set { bxy = value; } }

        /// <summary>
        /// The third value 529f equals NotesConvertToMime's 529, so the two properties carry the
        /// same number within the same section.
        /// </summary>
        [GlobalSetting]
        [LotusNotes]
        [ReportingLayout("Use Date Filtered Views", "Source Platform Migration Settings", 529f)]
        public bool NotesUseDateFilteredView { get { return bxz; } set { bxz = value; } }

        [GlobalSetting]
        [LotusNotes]
        [ReportingLayout("Remove Notes X-Headers", "Source Platform Migration Settings", 169)]
        public bool NotesRemoveXHeaders { get { return bya; } set { bya = value; } }

        /// <summary>
        /// The setter accepts any int, including negative values. No unit is stated in this class.
        /// </summary>
        [LotusNotes]
        [GlobalSetting]
        [ReportingLayout("Startup Delay", "Source Platform Migration Settings", 171)]
        public int NotesStartupDelay { get { return byb; } set { byb = value; } }

        [LotusNotes]
        [ReportingLayout("Address Book Processing", "Source Platform Migration Settings", 164f)]
        [GlobalSetting]
        public AddressBookMigration NotesAddressBookMigration { get { return byc; } set { byc = value; } }

        [GlobalSetting]
        [ReportingLayout("Migrate All Group Members", "Source Platform Migration Settings", 165)]
        [LotusNotes]
        public bool NotesExportAllGroupMembers { get { return byd; } set { byd = value; } }

        [LotusNotes]
        [ReportingLayout("Domain Replacement", "Source Platform Migration Settings", 170)]
        [GlobalSetting]
        public string NotesDomainReplacement { get { return bye; } set { bye = value; } }

        /// <summary>
        /// The getter returns the stored list reference itself, not a copy. Callers that add or
        /// remove pairs change this configuration directly, and a null assignment is stored as
        /// null.
        /// </summary>
        [GlobalSetting]
        [LotusNotes]
        [ReportingLayout("Migrate Non-Standard Views", "Source Platform Migration Settings", 170.1f)]
        public List<NameValueStringPair> NotesCustomViews { get { return byf; } set { byf = value; } }

        /// <summary>
        /// Like NotesCustomViews, this exposes the live stored list, so mutations through the
        /// getter are visible to every later reader.
        /// </summary>
        [LotusNotes]
        [GlobalSetting]
        [ReportingLayout("Server Address Mapping", "Source Platform Migration Settings", 170.2f)]
        public List<NameValueStringPair> NotesServerToIPMapping { get { return byg; } set { byg = value; } }

        [GlobalSetting]
        [ReportingLayout("Groups View Name", "Source Platform Migration Settings", 167f)]
        [LotusNotes]
        public string NotesGroupsView { get { return byh; } set { byh = value; } }

        [GlobalSetting]
        [LotusNotes]
        [ReportingLayout("People View Name", "Source Platform Migration Settings", 166f)]
        public string NotesPeopleView { get { return byi; } set { byi = value; } }

        [LotusNotes]
        [GlobalSetting]
        [ReportingLayout("Resource Appointments View Name", "Source Platform Migration Settings", 530)]
        public string NotesResourceCalendarView { get { return byj; } set { byj = value; } }

        [GlobalSetting]
        [LotusNotes]
        [ReportingLayout("Ignore Unresolvable Resource Appointment Owners", "Source Platform Migration Settings", 531)]
        public bool NotesIgnoreResourceAppointmentsWithoutConfig { get { return byk; } set { byk = value; } }

        /// <summary>
        /// The five form-type lists that follow each return their stored List&lt;string&gt;
        /// directly. They are independent of one another, so the same form type can appear in more
        /// than one list.
        /// </summary>
        [GlobalSetting]
        [LotusNotes]
        [ReportingLayout("Mail Form Types", "Source Platform Migration Settings", 532)]
        public List<string> NotesMailFormTypes { get { return byl; } set { byl = value; } }

        [ReportingLayout("Appointment Form Types", "Source Platform Migration Settings", 533)]
        [GlobalSetting]
        [LotusNotes]
        public List<string> NotesAppointmentFormTypes { get { return bym; } set { bym = value; } }

        [GlobalSetting]
        [ReportingLayout("Group Form Types", "Source Platform Migration Settings", 534)]
        [LotusNotes]
        public List<string> NotesGroupFormTypes { get { return byn; } set { byn = value; } }

        [GlobalSetting]
        [LotusNotes]
        [ReportingLayout("Contact Form Types", "Source Platform Migration Settings", 535)]
        public List<string> NotesContactFormTypes { get { return byo; } set { byo = value; } }

        [ReportingLayout("Resource Form Types", "Source Platform Migration Settings", 536)]
        [LotusNotes]
        [GlobalSetting]
        public List<string> NotesResourceFormTypes { get { return byp; } set { byp = value; } }

        /// <summary>
        /// Carries no platform tag, unlike most settings here. Nothing in this class checks for a
        /// folder that appears in both IncludedFolders and ExcludedFolders.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Included Folders", "Email Options", 130)]
        public List<string> IncludedFolders { get { return byq; } set { byq = value; } }

        [ReportingLayout("Excluded Folders", "Email Options", 130.1f)]
        [GlobalSetting]
        public List<string> ExcludedFolders { get { return byr; } set { byr = value; } }

        [ReportingLayout("Excluded Sync Addresses", "Source Platform Migration Settings", 145)]
        [GlobalSetting]
        [GroupWise]
        public List<string> ExcludedSyncAddresses { get { return bys; } set { bys = value; } }

        /// <summary>
        /// Its third value, 144, is lower than ExcludedSyncAddresses' 145, even though it is
        /// declared after it.
        /// </summary>
        [GroupWise]
        [ReportingLayout("Excluded Frequent Contact Addresses", "Source Platform Migration Settings", 144)]
        [GlobalSetting]
        public List<string> ExcludedFrequentContactAddresses { get { return byt; } set { byt = value; } }

        [GroupWise]
        [GlobalSetting]
        [ReportingLayout("System Address Book Sync Type", "Source Platform Migration Settings", 152)]
        public SystemAddressBookSyncType SystemAddressBookSyncType { get { return byu; } set { byu = value; } }

        [ReportingLayout("Migrate to 'My Contacts'", "Destination Platform Migration Settings", 210f)]
        [GoogleApps]
        [GlobalSetting]
        public bool UseMyContacts { get { return byv; } set { byv = value; } }

        /// <summary>
        /// The only property in this class tagged Exchange2003.
        /// </summary>
        [ReportingLayout("Category Labels", "Source Platform Migration Settings", 159f)]
        [Exchange2003]
        [GlobalSetting]
        public bool ExchangeCategories { get { return bjl; } set { bjl = value; } }

        [GlobalSetting]
        [ReportingLayout("Archive Label", "Source Platform Migration Settings", 160f)]
        [Pst]
        public string PstArchiveLabel { get { return byw; } set { byw = value; } }

        [MailArchive]
        [GlobalSetting]
        [ReportingLayout("Archive Label", "Source Platform Migration Settings", 190f)]
        public string FileSystemArchiveLabel { get { return byx; } set { byx = value; } }

        [ReportingLayout("Archive Labelling", "Source Platform Migration Settings", 188)]
        [GlobalSetting]
        [MailArchive]
        public FileSystemArchiveDestinationFolderType FileSystemArchiveDestinationFolderType { get { return byy; } set { byy = value; } }

        [ReportingLayout("Auto Generate Missing Message Ids", "Source Platform Migration Settings", 191)]
        [MailArchive]
        [GlobalSetting]
        public bool FileSystemArchiveAutoMessageIds { get { return byz; } set { byz = value; } }

        /// <summary>
        /// Tagged FileSystem, while the neighbouring file-system archive properties use the
        /// MailArchive tag, so selection by MailArchive leaves this one out.
        /// </summary>
        [ReportingLayout("FileSysArchive SpecialFolder Names", "Source Platform Migration Settings", 538)]
        [FileSystem]
        [GlobalSetting]
        public List<string> FileSystemArchiveSpecialFolderNames { get { return bza; } set { bza = value; } }

        /// <summary>
        /// GlobalSetting and Pst only, with no ReportingLayout, so it carries no label or section.
        /// </summary>
        [GlobalSetting]
        [Pst]
        public bool PstReplaceAddresses { get { return bzb; } set { bzb = value; } }

        /// <summary>
        /// Shares the third value 160f with PstArchiveLabel in the same section.
        /// </summary>
        [Pst]
        [GlobalSetting]
        [ReportingLayout("Archive Label Method", "Source Platform Migration Settings", 160f)]
        public PstArchiveNaming PstArchiveNaming { get { return bzc; } set { bzc = value; } }

        [ReportingLayout("Include Folders with missing Container Class", "Source Platform Migration Settings", 539)]
        [GlobalSetting]
        [Pst]
        public bool PstIncludeFolderWithMissingContainerClass { get { return bzd; } set { bzd = value; } }

        [GlobalSetting]
        [ReportingLayout("Special Folder Names", "Source Platform Migration Settings", 540)]
        [Pst]
        public List<string> PstSpecialFolderNames { get { return bze; } set { bze = value; } }

        /// <summary>
        /// SerializeAsJson is set on GlobalSetting, and there is no ReportingLayout. Unlike the
        /// surrounding Pst settings, it also carries no Pst tag.
        /// </summary>
        [GlobalSetting(SerializeAsJson = true)]
        public List<ExtendedMapiPropertyName> PstExtendedMapiProperties { get { return bzf; } set { bzf = value; } }

        /// <summary>
        /// This property and the four that follow form a Pst-tagged group for a stub-archive
        /// service: timeout, retry count, address, API key and StubArchiveType. The timeout and
        /// retry setters accept any int, including zero or negative values.
        /// </summary>
        [ReportingLayout("Archive2Anywhere Timeout", "Source Platform Migration Settings", 545.2f)]
        [GlobalSetting]
        [Pst]
        public int PstArchive2AnywhereTimeout { get { return bzg; } set { bzg = value; } }

        [Pst]
        [GlobalSetting]
        [ReportingLayout("Archive2Anywhere Retry", "Source Platform Migration Settings", 545.3f)]
        public int PstArchive2AnywhereRetry { get { return bzh; } set { bzh = value; } }

        [GlobalSetting]
        [Pst]
        [ReportingLayout("Archive2Anywhere URL", "Source Platform Migration Settings", 545.1f)]
        public string PstArchive2AnywhereUri { get { return bzi; } set { bzi = value; } }

        /// <summary>
        /// Encrypt and Sanitize are set on GlobalSetting only for this key and its ExchangeWs
        /// counterpart. The property itself still returns and stores the plain string.
        /// </summary>
        [GlobalSetting(Encrypt = true, Sanitize = true)]
        [ReportingLayout("Archive2Anywhere API Key", "Source Platform Migration Settings", 545.1f)]
        [Pst]
        public string PstArchive2AnywhereApiKey { get { return bzj; } set { bzj = value; } }

        [Pst]
        [ReportingLayout("Archive2Anywhere Archive Type", "Source Platform Migration Settings", 545.1f)]
        [GlobalSetting]
        public StubArchiveType PstArchive2AnywhereType { get { return bzk; } set { bzk = value; } }

        /// <summary>
        /// Same type and the same SerializeAsJson flag as PstExtendedMapiProperties, but it uses a
        /// separate backing field, so the two lists hold independent contents.
        /// </summary>
        [GlobalSetting(SerializeAsJson = true)]
        public List<ExtendedMapiPropertyName> ExtendedMapiProperties { get { return bzl; } set { bzl = value; } }

        /// <summary>
        /// This property and the four that follow mirror the Pst stub-archive group for ExchangeWs.
        /// Each uses its own backing field, so changing a Pst value never changes the ExchangeWs
        /// one.
        /// </summary>
        [ReportingLayout("Archive2Anywhere Timeout", "Source Platform Migration Settings", 545.2f)]
        [GlobalSetting]
        [ExchangeWs]
        public int ExchangeWsArchive2AnywhereTimeout { get { return bzm; } set { bzm = value; } }

        [GlobalSetting]
        [ReportingLayout("Archive2Anywhere Retry", "Source Platform Migration Settings", 545.3f)]
        [ExchangeWs]
        public int ExchangeWsArchive2AnywhereRetry { get { return bzn; } set { bzn = value; } }

        [ExchangeWs]
        [GlobalSetting]
        [ReportingLayout("Archive2Anywhere URL", "Source Platform Migration Settings", 545.1f)]
        public string ExchangeWsArchive2AnywhereUri { get { return bzo; } set { bzo = value; } }

        /// <summary>
        /// The same Encrypt and Sanitize flags as PstArchive2AnywhereApiKey. This key is stored
        /// separately from that one.
        /// </summary>
        [GlobalSetting(Encrypt = true, Sanitize = true)]
        [ReportingLayout("Archive2Anywhere API Key", "Source Platform Migration Settings", 545.1f)]
        [ExchangeWs]
        public string ExchangeWsArchive2AnywhereApiKey { get { return bzp; } set { bzp = value; } }

        [ReportingLayout("Archive2Anywhere Archive Type", "Source Platform Migration Settings", 545.1f)]
        [GlobalSetting]
        [ExchangeWs]
        public StubArchiveType ExchangeWsArchive2AnywhereType { get { return bzq; } set { bzq = value; } }

        /// <summary>
        /// Uses the third value 545.1f, which four of the stub-archive properties also carry in
        /// this section.
        /// </summary>
        [ReportingLayout("Primary Contact Type", "Source Platform Migration Settings", 545.1f)]
        [GlobalSetting]
        [ExchangeWs]
        public PrimaryContactType ExchangeWsPrimaryContactType { get { return bzr; } set { bzr = value; } }
    }
}
