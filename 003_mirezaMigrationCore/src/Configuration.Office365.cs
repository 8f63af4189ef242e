/*
 * Stores the connection and migration settings for Exchange Web Services, Microsoft Graph,
 * SharePoint and IMAP as get/set properties on the partial Configuration class. Most accessors
 * only read and write a backing field, and the rest are auto-properties, so no method holds logic,
 * runs in a required order or checks values. Attributes carry the metadata instead:
 * ReportingLayout gives a label, a section name and a number, and a second attribute tags the
 * settings group. Destination properties mostly carry ExchangeWsSetting, and source ones mostly
 * carry ExchangeWsExportSetting and an Export suffix. Credentials and URLs add Sanitize or Encrypt
 * flags.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        #region Global Settings

        /// <summary>
        /// Tagged as an Exchange Web Services setting but given no ReportingLayout, so unlike most
        /// of its neighbours it has no label, section or number; its accessors store and return the
        /// value with no checks.
        /// </summary>
        [ExchangeWsSetting()]
        public ExchangeVersion ExchangeWsRequestVersion { get { return bmr; } set { bmr = value; } }

        #endregion Global Settings

        #region Destination Platform Settings

        /// <summary>
        /// This is one of several destination URLs marked Sanitize = true; its number 90 sits just
        /// below the direct EWS URL at 90.1f.
        /// </summary>
        [ReportingLayout("Auto Discovery URL", "Destination Platform Server Settings", 90)]
        [ExchangeWsSetting(Sanitize = true)]
        public string ExchangeWsAutoDiscoveryUrl { get { return bms; } set { bms = value; } }

        /// <summary>
        /// The admin name has a layout entry in the server section, while the password that follows
        /// has none and adds Encrypt = true to Sanitize.
        /// </summary>
        [ReportingLayout("Admin Name", "Destination Platform Server Settings", 87)]
        [ExchangeWsSetting(Sanitize = true)]
        public string ExchangeWsAdminName { get { return bmt; } set { bmt = value; } }

        /// <summary>
        /// Encrypt and Sanitize are both set, the same pair used on the Graph client secret and on
        /// the source and IMAP passwords.
        /// </summary>
        [ExchangeWsSetting(Encrypt = true, Sanitize = true)]
        public string ExchangeWsAdminPassword { get { return bmu; } set { bmu = value; } }

        /// <summary>
        /// The domain name carries no Sanitize flag, unlike the admin name beside it.
        /// </summary>
        [ReportingLayout("Domain Name", "Destination Platform Server Settings", 86)]
        [ExchangeWsSetting()]
        public string ExchangeWsDomainName { get { return bmv; } set { bmv = value; } }

        /// <summary>
        /// The Graph client ID takes the attribute with no flags, while the client secret that
        /// follows is marked Encrypt and Sanitize.
        /// </summary>
        [ReportingLayout("Client ID", "Destination Platform Server Settings", 86)]
        [ExchangeWsSetting()]
        public string MicrosoftGraphClientId { get { return bmw; } set { bmw = value; } }

        /// <summary>
        /// Unlike the admin password, the client secret has both Encrypt = true and a
        /// ReportingLayout entry labelled Client Secret.
        /// </summary>
        [ReportingLayout("Client Secret", "Destination Platform Server Settings", 86)]
        [ExchangeWsSetting(Encrypt = true, Sanitize = true)]
        public string MicrosoftGraphClientSecret { get { return bmx; } set { bmx = value; } }

        /// <summary>
        /// Both document library names go in the Destination Platform Migration Settings section.
        /// They use the attribute without parentheses, which the language treats the same as the
        /// empty argument list used elsewhere.
        /// </summary>
        [ReportingLayout("Default SharePoint Document Library Name", "Destination Platform Migration Settings", 86)]
        [ExchangeWsSetting]
        public string SharePointDefaultDocumentLibraryName { get { return bmy; } set { bmy = value; } }

        /// <summary>
        /// The label Channel Message Library Name differs from the property name; the string is
        /// stored as given, with no validation on set.
        /// </summary>
        [ReportingLayout("Channel Message Library Name", "Destination Platform Migration Settings", 86)]
        [ExchangeWsSetting]
        public string Office365GroupDocumentLibraryName { get { return bmz; } set { bmz = value; } }

        [ReportingLayout("Office 365 Group Email", "Destination Platform Server Settings", 86)]
        [ExchangeWsSetting]
        public string Office365GroupEmail { get { return bna; } set { bna = value; } }

        /// <summary>
        /// Page size, timeout and retry count for Graph are plain ints with no range check, so zero
        /// or negative values are stored as set; several entries in this section share the number
        /// 86.
        /// </summary>
        [ReportingLayout("Maximum Results Per Request", "Destination Platform Server Settings", 86)]
        [ExchangeWsSetting]
        public int MicrosoftGraphPageSize { get { return bnb; } set { bnb = value; } }

        [ReportingLayout("Timeout", "Destination Platform Server Settings", 86)]
        [ExchangeWsSetting]
        public int MicrosoftGraphTimeout { get { return bnc; } set { bnc = value; } }

        /// <summary>
        /// This Graph retry count and the EWS retry count below share the label Retry Count and the
        /// same section, and differ only by their numbers, 86 and 95.
        /// </summary>
        [ReportingLayout("Retry Count", "Destination Platform Server Settings", 86)]
        [ExchangeWsSetting]
        public int MicrosoftGraphRetryCount { get { return bnd; } set { bnd = value; } }

        /// <summary>
        /// The test and public folder user names use 86.1f and 86.2f, fractional values between the
        /// 86 entries and the admin name at 87.
        /// </summary>
        [ReportingLayout("Exchange Test UserName", "Destination Platform Server Settings", 86.1f)]
        [ExchangeWsSetting(Sanitize = true)]
        public string ExchangeWsTestUserName { get { return bne; } set { bne = value; } }

        [ReportingLayout("Public Folder User Name", "Destination Platform Server Settings", 86.2f)]
        [ExchangeWsSetting(Sanitize = true)]
        public string ExchangeWsPublicFolderUserName { get { return bnf; } set { bnf = value; } }

        /// <summary>
        /// The EWS retry, wait and timeout settings are numbered 95, 95.1f and 96; the max wait
        /// time is a long while the other two are ints.
        /// </summary>
        [ReportingLayout("Retry Count", "Destination Platform Server Settings", 95)]
        [ExchangeWsSetting]
        public int ExchangeWsRetryCount { get { return bng; } set { bng = value; } }

        [ReportingLayout("Max Wait Time", "Destination Platform Server Settings", 95.1f)]
        [ExchangeWsSetting]
        public long ExchangeWsMaxWaitTime { get { return bnh; } set { bnh = value; } }

        [ReportingLayout("Timeout", "Destination Platform Server Settings", 96)]
        [ExchangeWsSetting]
        public int ExchangeWsTimeout { get { return bni; } set { bni = value; } }

        /// <summary>
        /// The credential and authentication methods are enum auto-properties, so a new
        /// Configuration holds each enum's zero value until one is assigned.
        /// </summary>
        [ReportingLayout("Credential Method", "Destination Platform Server Settings", 92)]
        [ExchangeWsSetting]
        public ExchangeCredentialMethod ExchangeWsCredentialMethod { get; set; }

        [ReportingLayout("Authentication Method", "Destination Platform Server Settings", 91)]
        [ExchangeWsSetting]
        public ExchangeWSAuthenticationMethod ExchangeWsAuthenticationMethod { get; set; }

        /// <summary>
        /// The explicit = false matches the default a bool already has, so a new instance starts
        /// with this flag off either way.
        /// </summary>
        [ReportingLayout("Use Workstation Credentials", "Destination Platform Server Settings", 91.1f)]
        [ExchangeWsSetting]
        public bool ExchangeWsUseLoggedInCredentials { get; set; } = false;

        /// <summary>
        /// The direct EWS URL at 90.1f is marked Sanitize, like the auto discovery URL at 90.
        /// </summary>
        [ReportingLayout("Direct Exchange EWS URL", "Destination Platform Server Settings", 90.1f)]
        [ExchangeWsSetting(Sanitize = true)]
        public string ExchangeWsDirectEWSUrl { get { return bnm; } set { bnm = value; } }

        [ReportingLayout("Include Public Folders In User List", "Destination Platform Server Settings", 93.1f)]
        [ExchangeWsSetting()]
        public bool ExchangeWsIncludePublicFoldersList { get; set; } = false;

        /// <summary>
        /// The SharePoint admin URL and the Hybrid flag that follows both use the number 98 in the
        /// server section.
        /// </summary>
        [ReportingLayout("SharePoint Admin Url", "Destination Platform Server Settings", 98)]
        [ExchangeWsSetting(Sanitize = true)]
        public string SharePointAdminUrl { get { return bno; } set { bno = value; } }

        [ReportingLayout("Hybrid", "Destination Platform Server Settings", 98)]
        [ExchangeWsSetting()]
        public bool SharePointHybrid { get; set; } = false;

        /// <summary>
        /// Max file size is a long, like the EWS max wait time, so it can hold values past the int
        /// range; no limit is enforced on set.
        /// </summary>
        [ReportingLayout("Max File Size", "Destination Platform Migration Settings", 220)]
        [ExchangeWsSetting()]
        public long SharePointMaxFileSize { get { return bnq; } set { bnq = value; } }

        /// <summary>
        /// The SharePoint retry count and timeout, numbered 99 and 100, follow the EWS ones at 95
        /// and 96 and are ints with no range check.
        /// </summary>
        [ReportingLayout("SharePoint Retry Count", "Destination Platform Server Settings", 99)]
        [ExchangeWsSetting]
        public int SharePointRetryCount { get { return bnr; } set { bnr = value; } }

        [ReportingLayout("SharePoint Timeout", "Destination Platform Server Settings", 100)]
        [ExchangeWsSetting]
        public int SharePointTimeout { get { return bns; } set { bns = value; } }

        /// <summary>
        /// Provision Sites (225) and its timeout check (226) are stored separately, and nothing
        /// here ties the int to the bool, so each can be set on its own.
        /// </summary>
        [ReportingLayout("Provision Sites", "Destination Platform Migration Settings", 225)]
        [ExchangeWsSetting()]
        public bool SharePointProvisionOneDriveSite { get { return bnt; } set { bnt = value; } }

        [ReportingLayout("Provision Sites Timeout Check", "Destination Platform Migration Settings", 226)]
        [ExchangeWsSetting()]
        public int SharePointProvisionSitesTimeoutCheck { get { return bnu; } set { bnu = value; } }

        [ReportingLayout("Ignore Sync Limits", "Destination Platform Migration Settings", 228.1f)]
        [ExchangeWsSetting]
        public bool SharePointIgnoreSyncLimits { get { return bnv; } set { bnv = value; } }

        /// <summary>
        /// The education license flag is an auto-property defaulting to false, while Ignore Sync
        /// Limits beside it is field-backed.
        /// </summary>
        [ReportingLayout("SharePoint Education License", "Destination Platform Migration Settings", 228.2f)]
        [ExchangeWsSetting]
        public bool SharePointEducationLicense { get; set; } = false;

        /// <summary>
        /// The team site and My Sites URLs share the number 227 and are marked Sanitize; the source
        /// side has matching labels on SharePointTeamSiteUrlExport and SharePointMySitesUrl.
        /// </summary>
        [ReportingLayout("Team Sites Url", "Destination Platform Migration Settings", 227)]
        [ExchangeWsSetting(Sanitize = true)]
        public string SharePointTeamSiteUrl { get { return bnx; } set { bnx = value; } }

        [ReportingLayout("My Sites Url", "Destination Platform Migration Settings", 227)]
        [ExchangeWsSetting(Sanitize = true)]
        public string SharePointMySitesUrlExport { get { return bny; } set { bny = value; } }

        /// <summary>
        /// The sub-path is an enum auto-property, so it starts at the enum's zero value.
        /// </summary>
        [ReportingLayout("Teams/Sites Directory", "Destination Platform Migration Settings", 228)]
        [ExchangeWsSetting]
        public SharePointTeamSiteSubPath SharePointTeamSiteSubPath { get; set; }

        /// <summary>
        /// The truncate and preserve-dates flags, at 222 and 223, are field-backed bools in the
        /// same migration section.
        /// </summary>
        [ReportingLayout("Truncate Folders and Files", "Destination Platform Migration Settings", 222)]
        [ExchangeWsSetting]
        public bool SharePointTruncateFolder { get { return boa; } set { boa = value; } }

        [ReportingLayout("Preserve File Created and Modified Dates", "Destination Platform Migration Settings", 223)]
        [ExchangeWsSetting]
        public bool SharePointPreserveFileCreatedModifiedDates { get { return bob; } set { bob = value; } }

        #region Global Settings

        /// <summary>
        /// Unlike its neighbours, this property carries GlobalSetting instead of ExchangeWsSetting
        /// and reports under Document Options. Its number, 223.05f, falls between preserve-dates at
        /// 223 and the anchor mailbox header at 223.1f.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Top Level Folder", "Document Options", 223.05f)]
        public string SharePointTopLevelFolder { get { return boc; } set { boc = value; } }

        #endregion Global Settings

        /// <summary>
        /// This is the destination anchor mailbox flag; the source counterpart is
        /// ExchangeWsAnchorMailboxExport at 192.1f.
        /// </summary>
        [ReportingLayout("Use X-AnchorMailbox Header", "Destination Platform Server Settings", 223.1f)]
        [ExchangeWsSetting]
        public bool ExchangeWsAnchorMailbox { get { return bod; } set { bod = value; } }

        #endregion Destination Platform Settings

        #region Source Platform Settings

        /// <summary>
        /// The source plan option has no attributes at all, so it gets no label, section or
        /// settings-group tag; as an auto-property it starts at its type's default value.
        /// </summary>
        public O365Plan Office365PlanOptionExport { get; set; }

        /// <summary>
        /// The source request version mirrors ExchangeWsRequestVersion but is tagged
        /// ExchangeWsExportSetting, and like it has no layout entry.
        /// </summary>
        [ExchangeWsExportSetting()]
        public ExchangeVersion ExchangeWsRequestVersionExport { get { return bof; } set { bof = value; } }

        /// <summary>
        /// Source server entries such as this one at 31 use lower numbers than the destination
        /// entries with the same label, such as 90 here.
        /// </summary>
        [ReportingLayout("Auto Discovery URL", "Source Platform Server Settings", 31)]
        [ExchangeWsExportSetting(Sanitize = true)]
        public string ExchangeWsAutoDiscoveryUrlExport { get { return bog; } set { bog = value; } }

        /// <summary>
        /// The provider and platform selections are free strings, not enums, and nothing on set
        /// checks them against a known list.
        /// </summary>
        [ReportingLayout("Selected Provider", "Source Platform Server Settings", 32)]
        [ExchangeWsExportSetting()]
        public string ExchangeWsSelectedProviderExport { get { return boh; } set { boh = value; } }

        [ReportingLayout("Selected Platform", "Source Platform Server Settings", 33)]
        [ExchangeWsExportSetting()]
        public string ExchangeWsSelectedPlatformExport { get { return boi; } set { boi = value; } }

        [ReportingLayout("Admin Name", "Source Platform Server Settings", 29)]
        [ExchangeWsExportSetting(Sanitize = true)]
        public string ExchangeWsAdminNameExport { get { return boj; } set { boj = value; } }

        /// <summary>
        /// The source admin password mirrors the destination one: Encrypt and Sanitize are set and
        /// there is no ReportingLayout.
        /// </summary>
        [ExchangeWsExportSetting(Encrypt = true, Sanitize = true)]
        public string ExchangeWsAdminPasswordExport { get { return bok; } set { bok = value; } }

        /// <summary>
        /// The source Graph client settings reuse the number 86 of their destination counterparts,
        /// under the Source Platform Server Settings section.
        /// </summary>
        [ReportingLayout("Client ID", "Source Platform Server Settings", 86)]
        [ExchangeWsExportSetting()]
        public string MicrosoftGraphClientIdExport { get { return bol; } set { bol = value; } }

        [ReportingLayout("Client Secret", "Source Platform Server Settings", 86)]
        [ExchangeWsExportSetting(Encrypt = true, Sanitize = true)]
        public string MicrosoftGraphClientSecretExport { get { return bom; } set { bom = value; } }

        [ReportingLayout("Office 365 Group Email", "Source Platform Server Settings", 86)]
        [ExchangeWsExportSetting()]
        public string Office365GroupEmailExport { get { return bon; } set { bon = value; } }

        [ReportingLayout("Maximum Results Per Request", "Source Platform Server Settings", 86)]
        [ExchangeWsExportSetting()]
        public int MicrosoftGraphPageSizeExport { get { return boo; } set { boo = value; } }

        [ReportingLayout("Timeout", "Source Platform Server Settings", 86)]
        [ExchangeWsExportSetting()]
        public int MicrosoftGraphTimeoutExport { get { return bop; } set { bop = value; } }

        [ReportingLayout("Retry Count", "Source Platform Server Settings", 86)]
        [ExchangeWsExportSetting()]
        public int MicrosoftGraphRetryCountExport { get { return boq; } set { boq = value; } }

        [ReportingLayout("Domain Name", "Source Platform Server Settings", 28)]
        [ExchangeWsExportSetting()]
        public string ExchangeWsDomainNameExport { get { return bor; } set { bor = value; } }

        /// <summary>
        /// Numbers 28.1f and 28.2f place the test and public folder user names just after the
        /// domain name at 28.
        /// </summary>
        [ReportingLayout("Test User Name", "Source Platform Server Settings", 28.1f)]
        [ExchangeWsExportSetting()]
        public string ExchangeWsTestUserNameExport { get { return bos; } set { bos = value; } }

        [ReportingLayout("Public Folder User Name", "Source Platform Server Settings", 28.2f)]
        [ExchangeWsExportSetting()]
        public string ExchangeWsPublicFolderUserNameExport { get { return bot; } set { bot = value; } }

        /// <summary>
        /// The source EWS retry, wait and timeout mirror the destination trio, with 36, 36.1f and
        /// 37 in place of 95, 95.1f and 96.
        /// </summary>
        [ReportingLayout("Retry Count", "Source Platform Server Settings", 36)]
        [ExchangeWsExportSetting()]
        public int ExchangeWsRetryCountExport { get { return bou; } set { bou = value; } }

        [ReportingLayout("Max Wait Time", "Source Platform Server Settings", 36.1f)]
        [ExchangeWsExportSetting()]
        public long ExchangeWsMaxWaitTimeExport { get { return bov; } set { bov = value; } }

        [ReportingLayout("Timeout", "Source Platform Server Settings", 37)]
        [ExchangeWsExportSetting()]
        public int ExchangeWsTimeoutExport { get { return bow; } set { bow = value; } }

        /// <summary>
        /// The source credential and authentication methods are enum auto-properties and start at
        /// each enum's zero value.
        /// </summary>
        [ReportingLayout("Credential Method", "Source Platform Server Settings", 33)]
        [ExchangeWsExportSetting()]
        public ExchangeCredentialMethod ExchangeWsCredentialMethodExport { get; set; }

        [ReportingLayout("Authentication Method", "Source Platform Server Settings", 32)]
        [ExchangeWsExportSetting()]
        public ExchangeWSAuthenticationMethod ExchangeWsAuthenticationMethodExport { get; set; }

        [ReportingLayout("Use Workstation Credentials", "Source Platform Server Settings", 32.1f)]
        [ExchangeWsExportSetting()]
        public bool ExchangeWsUseLoggedInCredentialsExport { get; set; } = false;

        [ReportingLayout("Direct Exchange EWS URL", "Source Platform Server Settings", 31.1f)]
        [ExchangeWsExportSetting(Sanitize = true)]
        public string ExchangeWsDirectEWSUrlExport { get { return bpa; } set { bpa = value; } }

        [ReportingLayout("Include Public Folders List", "Source Platform Server Settings", 32.2f)]
        [ExchangeWsSetting()]
        public bool ExchangeWsIncludePublicFoldersListExport { get; set; } = false;

        [ReportingLayout("SharePoint Admin Url", "Source Platform Server Settings", 38)]
        [ExchangeWsExportSetting(Sanitize = true)]
        public string SharePointAdminUrlExport { get { return bpc; } set { bpc = value; } }

        [ReportingLayout("Hybrid", "Destination Platform Server Settings", 98)]
        [ExchangeWsExportSetting()]
        public bool SharePointHybridExport { get; set; } = false;

        /// <summary>
        /// Source max file size has no ReportingLayout, like the source truncate, preserve-dates
        /// and provisioning settings that follow it.
        /// </summary>
        [ExchangeWsExportSetting()]
        public long SharePointMaxFileSizeExport { get { return bpe; } set { bpe = value; } }

        [ReportingLayout("SharePoint Retry Count", "Source Platform Server Settings", 39)]
        [ExchangeWsExportSetting()]
        public int SharePointRetryCountExport { get { return bpf; } set { bpf = value; } }

        [ReportingLayout("SharePoint Timeout", "Source Platform Server Settings", 40)]
        [ExchangeWsExportSetting()]
        public int SharePointTimeoutExport { get { return bpg; } set { bpg = value; } }

        /// <summary>
        /// Truncate for the source is an auto-property defaulting to false, whereas its destination
        /// counterpart is field-backed.
        /// </summary>
        [ExchangeWsExportSetting()]
        public bool SharePointTruncateFolderExport { get; set; } = false;

        [ExchangeWsExportSetting()]
        public bool SharePointPreserveFileCreatedModifiedDatesExport { get { return bpi; } set { bpi = value; } }

        [ExchangeWsExportSetting()]
        public bool SharePointProvisionOneDriveSiteExport { get { return bpj; } set { bpj = value; } }

        [ExchangeWsExportSetting()]
        public int SharePointProvisionSitesTimeoutCheckExport { get { return bpk; } set { bpk = value; } }

        /// <summary>
        /// The source team site and My Sites URLs both use 192; the My Sites property has no Export
        /// suffix although it carries ExchangeWsExportSetting.
        /// </summary>
        [ReportingLayout("Team Sites Url", "Source Platform Migration Settings", 192)]
        [ExchangeWsExportSetting(Sanitize = true)]
        public string SharePointTeamSiteUrlExport { get { return bpl; } set { bpl = value; } }

        [ReportingLayout("My Sites Url", "Source Platform Migration Settings", 192)]
        [ExchangeWsExportSetting(Sanitize = true)]
        public string SharePointMySitesUrl { get { return bpm; } set { bpm = value; } }

        /// <summary>
        /// Export batch size is an int with no bound enforced here, so zero or a negative value is
        /// stored as given.
        /// </summary>
        [ReportingLayout("Export Batch Size", "Source Platform Migration Settings", 195.5f)]
        [ExchangeWsExportSetting()]
        public int SharePointBatchSizeExport { get { return bpn; } set { bpn = value; } }

        [ReportingLayout("Use X-AnchorMailbox Header", "Source Platform Server Settings", 192.1f)]
        [ExchangeWsExportSetting]
        public bool ExchangeWsAnchorMailboxExport { get { return bpo; } set { bpo = value; } }

        /// <summary>
        /// The recoverable items mode starts at its enum's zero value; the label string at 192.3f
        /// is stored separately, and these accessors do not link the two.
        /// </summary>
        [ReportingLayout("Include Recoverable Mail Items", "Source Platform Server Settings", 192.2f)]
        [ExchangeWsExportSetting]
        public RecoverableItemsMigration ExchangeWsIncludeRecoverableMailItems { get; set; }

        [ReportingLayout("Recoverable Mail Items Label/Category", "Source Platform Server Settings", 192.3f)]
        [ExchangeWsExportSetting]
        public string ExchangeWsRecoverableMailItemsLabel { get { return bpq; } set { bpq = value; } }

        /// <summary>
        /// With no attributes, this flag carries no label, section or settings-group tag, and it
        /// defaults to false.
        /// </summary>
        public bool SharePointViewsFieldsGroupsExport { get; set; } = false;

        /// <summary>
        /// Document sharing type is field-backed at 195, between the user list entries at 194 and
        /// the batch size at 195.5f.
        /// </summary>
        [ReportingLayout("Document Sharing", "Source Platform Migration Settings", 195)]
        [ExchangeWsExportSetting()]
        public DocumentEmailSharingType SharePointDocumentSharingType { get { return bps; } set { bps = value; } }

        /// <summary>
        /// Both user list flags share the number 194 and default to false until set.
        /// </summary>
        [ReportingLayout("Include Team Sites User List Export", "Source Platform Migration Settings", 194)]
        [ExchangeWsExportSetting()]
        public bool SharePointIncludeTeamSitesUserListExport { get; set; } = false;

        [ReportingLayout("Include OneDrive Users Team Sites User List Export", "Source Platform Migration Settings", 194)]
        [ExchangeWsExportSetting()]
        public bool SharePointIncludeOneDriveTeamSitesUserListExport { get; set; } = false;

        // Imap Settings

        [ReportingLayout("Server Address", "Source Platform Server Settings", 54)]
        [ImapSetting(
            Sanitize = true
            )]
        public string ImapServerAddress { get { return bpv; } set { bpv = value; } }

        /// <summary>
        /// Server port is a plain int with no range check; the server address above is marked
        /// Sanitize and the port is not.
        /// </summary>
        [ReportingLayout("Server Port", "Source Platform Server Settings", 55)]
        [ImapSetting()]
        public int ImapServerPort { get { return bpw; } set { bpw = value; } }

        /// <summary>
        /// The IMAP admin name and password follow the Exchange pattern: the name has a layout
        /// entry at 57, and the password is marked Encrypt and Sanitize with no layout entry.
        /// </summary>
        [ReportingLayout("Admin User Name", "Source Platform Server Settings", 57)]
        [ImapSetting(Sanitize = true)]
        public string ImapAdminName { get { return bpx; } set { bpx = value; } }

        [ImapSetting(Encrypt = true, Sanitize = true)]
        public string ImapAdminPassword { get { return bpy; } set { bpy = value; } }

        #endregion Source Platform Settings
    }
}
