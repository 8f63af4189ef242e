using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Common.MigrationReadiness;

namespace mireza.Migration.Core
{
  public partial class Configuration
  {
    /// <summary>
    /// Lotus Notes archive migration options
    /// </summary>
    [MigrationReadiness("Settings_NotesArchiveMigration", "Settings_Prefix_Database")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Account/Archive Processing", "Source Platform Migration Settings", 161)]
    public ArchiveMigration NotesArchiveMigration { get { return cpn; } set { cpn = value; } }

    /// <summary>
    /// Lotus Notes email name resolution options
    /// </summary>
    [MigrationReadiness("Settings_NotesNameResolutionEmail", "Settings_Prefix_Email")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Name Resolution", "Source Platform Migration Settings", 162)]
    public NotesNameResolution NotesNameResolutionEmail { get { return cpo; } set { cpo = value; } }

    /// <summary>
    /// Lotus Notes appointment name resolution options
    /// </summary>
    [MigrationReadiness("Settings_NotesNameResolutionAppointments", "Settings_Prefix_Database")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Appointment Name Resolution", "Source Platform Migration Settings", 168)]
    public NotesNameResolution NotesNameResolutionAppointments { get { return cpp; } set { cpp = value; } }

    /// <summary>
    /// Lotus Notes contact name resolution options
    /// </summary>
    [MigrationReadiness("Settings_NotesNameResolutionContacts", "Settings_Prefix_Contact")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Name Resolution", "Source Platform Migration Settings", 528)]
    public NotesNameResolution NotesNameResolutionContacts { get { return cpq; } set { cpq = value; } }
    /// <summary>
    /// Lotus Notes sent items destination options
    /// </summary>
    [MigrationReadiness("Settings_NotesSentItemsDestination", "Settings_Prefix_Email")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Sent Items Destination", "Source Platform Migration Settings", 163)]
    public NotesSentItemsDestination NotesSentItemsDestination { get { return _notesSentItemsDestination; } set { _notesSentItemsDestination = value; } }

    /// <summary>
    /// TRUE if RTF should be converted to Mime, otherwise FALSE
    /// </summary>
    [MigrationReadiness("Settings_NotesConvertToMime", "Settings_Prefix_Email")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Convert Rtf To Mime", "Source Platform Migration Settings", 529)]
    public bool NotesConvertToMime { get { return cps; } set { cps = value; } }
    /// <summary>
    /// TRUE if Date filtered  if Lotus Notes views should be used if available, otherwise FALSE
    /// </summary>    
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Use Date Filtered Views", "Source Platform Migration Settings", 529)]
    public bool NotesUseDateFilteredView { get { return cpt; } set { cpt = value; } }

        /// <summary>
        /// TRUE if Lotus Notes email headers should be removed when converting to MIME or Exchange, otherwise FALSE
        /// </summary>
        [MigrationReadiness("Settings_NotesRemoveXHeaders", "Settings_Prefix_Email")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Remove Notes X-Headers", "Source Platform Migration Settings", 169)]
    public bool NotesRemoveXHeaders { get { return cpu; } set { cpu = value; } }

    /// <summary>
    /// Lotus notes contact account migration options
    /// </summary>
    [MigrationReadiness("Settings_AddressBookMigration", "Settings_Prefix_Contact")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Address Book Processing", "Source Platform Migration Settings", 164)]
    public AddressBookMigration NotesAddressBookMigration { get { return _notesAddressBookMigration; } set { _notesAddressBookMigration = value; } }
    /// <summary>
    /// true if group contacts should include all group members, otherwise false
    /// </summary>
    [MigrationReadiness("Settings_NotesExportAllGroupMembers", "Settings_Prefix_Contact")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Migrate All Group Members", "Source Platform Migration Settings", 165)]
    public bool NotesExportAllGroupMembers { get { return cpw; } set { cpw = value; } }
      /// <summary>
      /// A comma deliniated option providing replacement domain values in the form search_domain:replace_domain. Case sensitive. For example, to replace oldcompany.local with newcompany.net, add the string 'oldcompany.local:newcompany.net' to this option
      /// </summary>
    [MigrationReadiness("Settings_NotesDomainReplacement", "Settings_Prefix_Database")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Domain Replacement", "Source Platform Migration Settings", 170)]
    public string NotesDomainReplacement { get { return cpx; } set { cpx = value; } }

    /// <summary>
    /// A comma deliniated option providing additional user view name colleciton. Must be in the form viewname:clientType where clientType is one of the non-standard mailfile view types that is currently not supported
    /// </summary>
    [MigrationReadiness("Settings_NotesCustomViews", "Settings_Prefix_Email")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Migrate Non-Standard Views", "Source Platform Migration Settings", 170.1f)]
    public List<NameValueStringPair> NotesCustomViews { get { return cpy; } set { cpy = value; } }

    /// <summary>
    /// Each pair maps a Notes server name to an address; the list may be null or empty, as nothing
    /// here sets a default.
    /// </summary>
    [MigrationReadiness("Settings_NotesServerToIPMapping", "Settings_Prefix_Database")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Server Address Mapping", "Source Platform Migration Settings", 170.2f)]
    public List<NameValueStringPair> NotesServerToIPMapping { get { return cpz; } set { cpz = value; } }

    /// <summary>
    /// The name of the Lotus Notes view to use when resolving Groups, if not specified defaults are used
    /// </summary>
    [MigrationReadiness("Settings_NotesGroupsView", "Settings_Prefix_Contact")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Groups View Name", "Source Platform Migration Settings", 167)]
    public string NotesGroupsView { get { return cqa; } set { cqa = value; } }
    /// <summary>
    /// The name of the Lotus Notes view to use when resolving People, if not specified defaults are used
    /// </summary>
    [MigrationReadiness("Settings_NotesPeopleView", "Settings_Prefix_Contact")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("People View Name", "Source Platform Migration Settings", 166)]
    public string NotesPeopleView { get { return cqb; } set { cqb = value; } }
    /// <summary>
    /// The name of the Lotus Notes view to use when resolving Resource Calendars, if not specified defaults are used
    /// </summary>
    [MigrationReadiness("Settings_NotesResourceCalendarView", "Settings_Prefix_Database")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Resource Appointments View Name", "Source Platform Migration Settings", 530)]
    public string NotesResourceCalendarView { get { return cqc; } set { cqc = value; } }

    /// <summary>
    /// Readiness grouping is Database, while the related resource view name also uses that prefix.
    /// </summary>
    [MigrationReadiness("Settings_NotesIgnoreResourceAppointmentsWithoutConfig", "Settings_Prefix_Database")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Ignore Unresolvable Resource Appointment Owners", "Source Platform Migration Settings", 531)]
    public bool NotesIgnoreResourceAppointmentsWithoutConfig { get { return cqd; } set { cqd = value; } }

    /// <summary>
    /// The five form-type lists share the Form_Type readiness prefix and consecutive sort keys 532
    /// to 536; keep that run intact when adding another.
    /// </summary>
    [MigrationReadiness("Settings_NotesMailFormTypes", "Settings_Prefix_Form_Type")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Mail Form Types", "Source Platform Migration Settings", 532)]
    public List<string> NotesMailFormTypes { get { return cqe; } set { cqe = value; } }

    [MigrationReadiness("Settings_NotesAppointmentFormTypes", "Settings_Prefix_Form_Type")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Appointment Form Types", "Source Platform Migration Settings", 533)]
    public List<string> NotesAppointmentFormTypes { get { return cqf; } set { cqf = value; } }

    [MigrationReadiness("Settings_NotesGroupFormTypes", "Settings_Prefix_Form_Type")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Group Form Types", "Source Platform Migration Settings", 534)]
    public List<string> NotesGroupFormTypes { get { return cqg; } set { cqg = value; } }

    [MigrationReadiness("Settings_NotesContactFormTypes", "Settings_Prefix_Form_Type")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Contact Form Types", "Source Platform Migration Settings", 535)]
    public List<string> NotesContactFormTypes { get { return cqh; } set { cqh = value; } }

    [MigrationReadiness("Settings_NotesResourceFormTypes", "Settings_Prefix_Form_Type")]
    [GlobalSetting, LotusNotes]
    [ReportingLayout("Resource Form Types", "Source Platform Migration Settings", 536)]
    public List<string> NotesResourceFormTypes { get { return cqi; } set { cqi = value; } }

    /// <summary>
    /// Attributes sit above the summary comment here, so the XML doc comment is not attached to the
    /// property; keep doc comments directly above attributes for them to reach generated
    /// documentation.
    /// </summary>
    [MigrationReadiness("Settings_IncludedFolders", "Settings_Prefix_Email")]
    [GlobalSetting]
    [ReportingLayout("Included Folders", "Email Options", 130)]
    /// <summary>
    /// Email folders to include in migration
    /// </summary>
    public List<string> IncludedFolders { get { return _includedFolders; } set { _includedFolders = value; } }
    /// <summary>
    /// Sort key 130.1f places this directly after Included Folders (130) in the Email Options
    /// section; keep the two keys adjacent if either moves.
    /// </summary>
    [MigrationReadiness("Settings_ExcludedFolders", "Settings_Prefix_Email")]
    [GlobalSetting]
    [ReportingLayout("Excluded Folders", "Email Options", 130.1f)]
    /// <summary>
    /// Email folders to exclude in migration
    /// </summary>
    public List<string> ExcludedFolders { get { return _excludedFolders; } set { _excludedFolders = value; } }
    /// <summary>
    /// GroupWise-only list; entries are addresses skipped when the synchronised address book is
    /// processed.
    /// </summary>
    [MigrationReadiness("Settings_ExcludedSyncAddresses", "Settings_Prefix_Contact")]
    [GlobalSetting, GroupWise]
    [ReportingLayout("Excluded Sync Addresses", "Source Platform Migration Settings", 145)]
    /// <summary>
    /// Addresses to exclude when processing synchronised addressbook
    /// </summary>
    public List<string> ExcludedSyncAddresses { get { return cql; } set { cql = value; } }

    /// <summary>
    /// Reported at 144, ahead of Excluded Sync Addresses at 145, so the two GroupWise exclusion
    /// lists appear in that order.
    /// </summary>
    [MigrationReadiness("Settings_ExcludedFrequentContactAddresses", "Settings_Prefix_Contact")]
    [GlobalSetting, GroupWise]
    [ReportingLayout("Excluded Frequent Contact Addresses", "Source Platform Migration Settings", 144)]
    /// <summary>
    /// Addresses to exclude when processing frequent addresses
    /// </summary>
    public List<string> ExcludedFrequentContactAddresses { get { return cqm; } set { cqm = value; } }
    /// <summary>
    /// GroupWise-only enum setting reported at 152.
    /// </summary>
    [MigrationReadiness("Settings_SystemAddressBookSyncType", "Settings_Prefix_Contact")]
    [GlobalSetting, GroupWise]
    [ReportingLayout("System Address Book Sync Type", "Source Platform Migration Settings", 152)]
    public SystemAddressBookSyncType SystemAddressBookSyncType { get { return _systemAddressBookSyncType; } set { _systemAddressBookSyncType = value; } }

 
    /// <summary>
    /// Only option here placed under Destination Platform Migration Settings.
    /// </summary>
    [MigrationReadiness("Settings_UseMyContacts", "Settings_Prefix_Contact")]
    [GlobalSetting, GoogleApps]
    [ReportingLayout("Migrate to 'My Contacts'", "Destination Platform Migration Settings", 210)]
    public bool UseMyContacts { get { return cqo; } set { cqo = value; } }


    /// <summary>
    /// Indicates how Pst Archives should be treated
    /// </summary>    
    [GlobalSetting, Pst]
    [ReportingLayout("Archive Label", "Source Platform Migration Settings", 160)]
    public string PstArchiveLabel { get { return cqp; } set { cqp = value; } }

    /// <summary>
    /// Archive label for file-system archives, tagged MailArchive rather than Pst; reported at 190,
    /// after the labelling mode at 188.
    /// </summary>
    [GlobalSetting, MailArchive]
    [ReportingLayout("Archive Label", "Source Platform Migration Settings", 190)]
    public string FileSystemArchiveLabel { get { return cqq; } set { cqq = value; } }

    /// <summary>
    /// Reported at 188 so the labelling mode comes before the label text at 190 it governs.
    /// </summary>
    [GlobalSetting, MailArchive]
    [ReportingLayout("Archive Labelling", "Source Platform Migration Settings", 188)]
    public FileSystemArchiveDestinationFolderType FileSystemArchiveDestinationFolderType { get { return cqr; } set { cqr = value; } }

    /// <summary>
    /// Tagged FileSystem while the neighbouring file-system archive options use MailArchive, so
    /// platform filtering groups it separately from them.
    /// </summary>
    [GlobalSetting, FileSystem]
    [ReportingLayout("FileSysArchive SpecialFolder Names", "Source Platform Migration Settings", 538)]
    public List<string> FileSystemArchiveSpecialFolderNames { get { return cqt; } set { cqt = value; } }


    /// <summary>
    /// Sort key 191 places this after the file-system archive label at 190.
    /// </summary>
    [GlobalSetting, MailArchive]
    [ReportingLayout("Auto Generate Missing Message Ids", "Source Platform Migration Settings", 191)]
    public bool FileSystemArchiveAutoMessageIds { get { return cqs; } set { cqs = value; } }


    /// <summary>
    /// Shares sort key 160 with PstArchiveLabel in the same section, so their relative order in
    /// reports is not fixed by this key.
    /// </summary>
    [GlobalSetting, Pst]
    [ReportingLayout("Archive Label Method", "Source Platform Migration Settings", 160)]
    public PstArchiveNaming PstArchiveNaming { get { return _pstArchiveNaming; } set { _pstArchiveNaming = value; } }

    [GlobalSetting, Pst]
    [ReportingLayout("Include Folders with missing Container Class", "Source Platform Migration Settings", 539)]
    public bool PstIncludeFolderWithMissingContainerClass { get { return cqv; } set { cqv = value; } }

    [GlobalSetting, Pst]
    [ReportingLayout("Special Folder Names", "Source Platform Migration Settings", 540)]
    public List<string> PstSpecialFolderNames { get { return cqw; } set { cqw = value; } }
    /// <summary>
    /// Serialized as JSON and carries no platform attribute or ReportingLayout, so it is not tied
    /// to the Pst group or placed in reports despite its Pst prefix; the list holds structured
    /// entries rather than plain strings.
    /// </summary>
    [GlobalSetting(SerializeAsJson = true)]
    public List<ExtendedMapiPropertyName> PstExtendedMapiProperties { get { return cqx; } set { cqx = value; } }
    /// <summary>
    /// Timeout and retry take plain int values; this class applies no range or unit check, so zero
    /// or negative values pass through as set.
    /// </summary>
    [GlobalSetting, Pst]
    [ReportingLayout("Archive2Anywhere Timeout", "Source Platform Migration Settings", 545.2f)]
    public int PstArchive2AnywhereTimeout { get { return cqy; } set { cqy = value; } }
    /// <summary>
    /// Sort key 545.3f keeps retry after timeout at 545.2f; the ExchangeWs counterparts use the
    /// same keys so both platforms report in one order.
    /// </summary>
    [GlobalSetting, Pst]
    [ReportingLayout("Archive2Anywhere Retry", "Source Platform Migration Settings", 545.3f)]
    public int PstArchive2AnywhereRetry { get { return cqz; } set { cqz = value; } }
    /// <summary>
    /// Stored as a string, not a Uri, so no format check happens when the value is assigned.
    /// </summary>
    [GlobalSetting, Pst]
    [ReportingLayout("Archive2Anywhere URL", "Source Platform Migration Settings", 545.1f)]
    public string PstArchive2AnywhereUri { get { return cra; } set { cra = value; } }
    /// <summary>
    /// Encrypt and Sanitize are set only on the two Archive2Anywhere API key options; any new
    /// secret-bearing option needs the same flags or it is stored and reported like the other plain
    /// settings.
    /// </summary>
    [GlobalSetting(Encrypt =true,Sanitize =true), Pst]
    [ReportingLayout("Archive2Anywhere API Key", "Source Platform Migration Settings", 545.1f)]
    public string PstArchive2AnywhereApiKey { get { return crb; } set { crb = value; } }
    /// <summary>
    /// Shares StubArchiveType with ExchangeWsArchive2AnywhereType; a new enum member affects both
    /// platforms.
    /// </summary>
    [GlobalSetting, Pst]
    [ReportingLayout("Archive2Anywhere Archive Type", "Source Platform Migration Settings", 545.1f)]
    public StubArchiveType PstArchive2AnywhereType { get { return crc; } set { crc = value; } }
    /// <summary>
    /// Same element type and JSON serialization as PstExtendedMapiProperties but global to all
    /// platforms and labelled for readiness checks; the two lists are separate fields and changing
    /// one leaves the other untouched.
    /// </summary>
    [MigrationReadiness("Settings_ExtendedMapiProperties", "Settings_Prefix_Email")]
    [GlobalSetting(SerializeAsJson = true)]
    public List<ExtendedMapiPropertyName> ExtendedMapiProperties { get { return crd; } set { crd = value; } }
    /// <summary>
    /// The ExchangeWs Archive2Anywhere options duplicate the Pst ones with their own fields and a
    /// readiness label under Settings_Prefix_Archive2Anywhere, which the Pst versions do not carry.
    /// </summary>
    [MigrationReadiness("Settings_ExchangeWsArchive2AnywhereTimeout", "Settings_Prefix_Archive2Anywhere")]
    [GlobalSetting, ExchangeWs]
    [ReportingLayout("Archive2Anywhere Timeout", "Source Platform Migration Settings", 545.2f)]
    public int ExchangeWsArchive2AnywhereTimeout { get { return cre; } set { cre = value; } }
    [MigrationReadiness("Settings_ExchangeWsArchive2AnywhereRetry", "Settings_Prefix_Archive2Anywhere")]
    [GlobalSetting, ExchangeWs]
    [ReportingLayout("Archive2Anywhere Retry", "Source Platform Migration Settings", 545.3f)]
    public int ExchangeWsArchive2AnywhereRetry { get { return crf; } set { crf = value; } }
    [MigrationReadiness("Settings_ExchangeWsArchive2AnywhereUri", "Settings_Prefix_Archive2Anywhere")]
    [GlobalSetting, ExchangeWs]
    [ReportingLayout("Archive2Anywhere URL", "Source Platform Migration Settings", 545.1f)]
    public string ExchangeWsArchive2AnywhereUri { get { return crg; } set { crg = value; } }
    /// <summary>
    /// Mirrors the Pst API key option: Encrypt and Sanitize must stay set here as well, since both
    /// keys carry the same kind of value under different source platforms.
    /// </summary>
    [MigrationReadiness("Settings_ExchangeWsArchive2AnywhereApiKey", "Settings_Prefix_Archive2Anywhere")]
    [GlobalSetting(Encrypt = true,Sanitize =true), ExchangeWs]
    [ReportingLayout("Archive2Anywhere API Key", "Source Platform Migration Settings", 545.1f)]
    public string ExchangeWsArchive2AnywhereApiKey { get { return crh; } set { crh = value; } }
    [MigrationReadiness("Settings_ExchangeWsArchive2AnywhereType", "Settings_Prefix_Archive2Anywhere")]
    [GlobalSetting, ExchangeWs]
    [ReportingLayout("Archive2Anywhere Archive Type", "Source Platform Migration Settings", 545.1f)]
    public StubArchiveType ExchangeWsArchive2AnywhereType { get { return cri; } set { cri = value; } }
    /// <summary>
    /// Carries the Email readiness prefix although it governs contact type.
    /// </summary>
    [MigrationReadiness("Settings_ExchangeWsPrimaryContactType", "Settings_Prefix_Email")]
    [GlobalSetting, ExchangeWs]
    [ReportingLayout("Primary Contact Type", "Source Platform Migration Settings", 545.1f)]
    public PrimaryContactType ExchangeWsPrimaryContactType { get { return crj; } set { crj = value; } }
    /// <summary>
    /// Contact aliases group under the Contact readiness prefix while still sharing sort key 545.1f
    /// with the Archive2Anywhere options.
    /// </summary>
    [MigrationReadiness("Settings_ExcludeGroupGALContactAliases", "Settings_Prefix_Contact")]
    [GlobalSetting, ExchangeWs]
    [ReportingLayout("Exclude Contact Aliases", "Source Platform Migration Settings", 545.1f)]
    public bool ExcludeGroupGALContactAliases { get { return crk; } set { crk = value; } }

    /// <summary>
    /// When processing each MIME message, check if there is a message id and if one is missing or contains incorrect values replace the MIME message with a new value
    /// </summary>
    [GlobalSetting, Pst]
    [ReportingLayout("AutoGenerate Missing MessageIds", "Source Platform Migration Settings", 541)]
    public bool PstAutoGenMissingMessageIds { get { return crl; } set { crl = value; } }

    /// <summary>
    /// No readiness label, like the other Pst-only options here; these appear in reports but not in
    /// readiness checks.
    /// </summary>
    [GlobalSetting, Pst]
    [ReportingLayout("Allow Duplicate Messages", "Source Platform Migration Settings", 542)]
    public bool PstAllowDuplicateMessages { get { return crm; } set { crm = value; } }
    /// <summary>
    /// Are MailItems with a null To Property to be included, otherwise, false
    /// </summary>
    [GlobalSetting, Pst]
    [ReportingLayout("Migrate Drafts", "Source Platform Migration Settings", 543)]
    public bool PstAllowDrafts { get { return crn; } set { crn = value; } }
    /// <summary>
    /// Holds item classes to skip, despite the property name using Types.
    /// </summary>
    [GlobalSetting, Pst]
    [ReportingLayout("Excluded Item Classes", "Source Platform Migration Settings", 544)]
    public List<string> PstExcludedItemTypes { get { return cro; } set { cro = value; } }
    /// <summary>
    /// Kept as an encoding name string; no lookup or validation happens on assignment.
    /// </summary>
    [GlobalSetting, Pst]
    [ReportingLayout("Pst Encoding", "Source Platform Migration Settings", 545)]
    public string PstEncoding { get { return crp; } set { crp = value; } }

    /// <summary>
    /// Scalix option reported at 546 in the shared source-platform section.
    /// </summary>
    [MigrationReadiness("Settings_TraceScalixFolderRequests", "Settings_Prefix_Trace")]
    [GlobalSetting, Scalix]
    [ReportingLayout("Trace Scalix Folder Requests", "Source Platform Migration Settings", 546)]
    public bool TraceScalixFolderRequests { get { return crq; } set { crq = value; } }

    /// <summary>
    /// When set this data options are used to replace email addresses. See the Data Options Key/Values for more details.
    /// </summary>
    [MigrationReadiness("Settings_ReplaceDomainAddresses", "Settings_Prefix_Address_Replacement")]
    [GlobalSetting]
    [ReportingLayout("Replace Usernames", "Address Replacements", 120)]
    public bool ReplaceDomainAddresses { get { return crr; } set { crr = value; } }

    /// <summary>
    /// Google and ExchangeWs delegate and signature options use sort keys 548 to 552 in that order.
    /// </summary>
    [MigrationReadiness("Settings_GoogleDelegates", "Settings_Prefix_Other")]
    [GlobalSetting, GoogleApps]
    [ReportingLayout("Migrate Account Delegates", "Source Platform Migration Settings", 548)]
    public bool GoogleDelegates { get { return crs; } set { crs = value; } }

    [MigrationReadiness("Settings_GoogleSignatures", "Settings_Prefix_Other")]
    [GlobalSetting, GoogleApps]
    [ReportingLayout("Migrate Signatures", "Source Platform Migration Settings", 549)]
    public bool GoogleSignatures { get { return crt; } set { crt = value; } }
    [MigrationReadiness("Settings_ExchangeWsDelegates", "Settings_Prefix_User")]
    [GlobalSetting, ExchangeWs]
    [ReportingLayout("Migrate Account Delegates", "Source Platform Migration Settings", 550)]
    public bool ExchangeWsDelegates { get { return cru; } set { cru = value; } }
    [MigrationReadiness("Settings_ExchangeWsSignatures", "Settings_Prefix_User")]
    [GlobalSetting, ExchangeWs]
    [ReportingLayout("Migrate Signatures", "Source Platform Migration Settings", 551)]
    public bool ExchangeWsSignatures { get { return crv; } set { crv = value; } }
    [MigrationReadiness("Settings_ExchangeWsOutOfOffice", "Settings_Prefix_User")]
    [GlobalSetting, ExchangeWs]
    [ReportingLayout("Migrate Out Of Office", "Source Platform Migration Settings", 552)]
    public bool ExchangeWsOutOfOffice { get { return crw; } set { crw = value; } }
  }
}
