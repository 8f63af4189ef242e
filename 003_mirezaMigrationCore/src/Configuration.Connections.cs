/*
 * Holds the connection and server settings for the migration's source and destination platforms as
 * properties of the partial Configuration class. They are grouped by platform: IMAP, Zimbra, file
 * system, Dropbox, Box, SharePoint on premise, consumer mail accounts, Google Vault and Office 365
 * groups. Each property reads and writes its private backing field directly, and no setter
 * validates, so zero, negative or null values are stored as given. Marker attributes tag each
 * setting's platform and may carry Encrypt and Sanitize flags. ReportingLayout supplies a display
 * label, a section name and a numeric ordering value. Export-suffixed properties mostly fall under
 * Source Platform sections, and their import counterparts fall under Destination Platform
 * sections.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
	public partial class Configuration
	{
		#region "Server Settings"

		//IMAP Server Settings

		[ReportingLayout("Use SSL", "Source Platform Server Settings", 56)]
		[ImapSetting]
		public bool ImapSSL
		{
			// The getter and setter pass straight through to the backing field with no check.
			// Every property here follows this pattern except BoxEmailDomain.
			get => bpz;
			set => bpz = value;
		}

		/// <summary>
		/// The ordering value is written as a float (58.0f) while its neighbours use integers.
		/// ReportingLayout accepts fractional values, which the timeout entries below rely on.
		/// </summary>
		[ReportingLayout("Authentication", "Source Platform Server Settings", 58.0f)]
		[ImapSetting]
		public ImapAuthentication ImapAuthentication
		{
			get => bqa;
			set => bqa = value;
		}

		[ImapSetting(Sanitize = true)]
		[ReportingLayout("Test User Name", "Source Platform Server Settings", 60)]
		public string ImapTestName
		{
			get => bqb;
			set => bqb = value;
		}

		/// <summary>
		/// The password carries Encrypt and Sanitize flags but no ReportingLayout, unlike the test
		/// user name above it.
		/// </summary>
		[ImapSetting(Encrypt = true, Sanitize = true)]
		public string ImapTestPassword
		{
			get => bqc;
			set => bqc = value;
		}

		/// <summary>
		/// The fractional ordering values 60.1 and 60.2 place the two timeouts after Test User Name
		/// at 60 and before any entry at 61. In numeric order the IMAP entries therefore run 56,
		/// 58, 60, 60.1, 60.2.
		/// </summary>
		[ReportingLayout("Connect Timeout", "Source Platform Server Settings", 60.1f)]
		[ImapSetting]
		public int ImapServerConnectTimeout
		{
			// No range is enforced, so a zero or negative timeout is stored as given. What such a
			// value means is left to the code that reads it.
			get => bqd;
			set => bqd = value;
		}

		[ImapSetting]
		[ReportingLayout("Read Timeout", "Source Platform Server Settings", 60.2f)]
		public int ImapServerReadTimeout
		{
			get => bqe;
			set => bqe = value;
		}

		//Zimbra Server Settings

		[ReportingLayout("Server Address", "Source Platform Server Settings", 47)]
		[ZimbraSetting(Sanitize = true)]
		public string ZimbraServerAddress
		{
			get => bqf;
			set => bqf = value;
		}

		/// <summary>
		/// REST and SOAP protocols are held separately, and each pairs with its own port
		/// (ZimbraRESTPort, ZimbraSOAPPort). Both protocol entries share ordering value 48, so the
		/// number alone does not fix their relative order.
		/// </summary>
		[ZimbraSetting]
		[ReportingLayout("REST Connection Protocol", "Source Platform Server Settings", 48)]
		public ConnectionProtocol ZimbraConnectionProtocol
		{
			get => bqg;
			set => bqg = value;
		}

		[ZimbraSetting]
		[ReportingLayout("SOAP Connection Protocol", "Source Platform Server Settings", 48)]
		public ConnectionProtocol ZimbraSoapConnectionProtocol
		{
			get => bqh;
			set => bqh = value;
		}

		[ZimbraSetting]
		[ReportingLayout("SOAP Port", "Source Platform Server Settings", 49)]
		public int ZimbraSOAPPort
		{
			get => bqi;
			set => bqi = value;
		}

		[ZimbraSetting]
		[ReportingLayout("REST Port", "Source Platform Server Settings", 50)]
		public int ZimbraRESTPort
		{
			get => bqj;
			set => bqj = value;
		}

		[ReportingLayout("Admin User Name", "Source Platform Server Settings", 51)]
		[ZimbraSetting(Sanitize = true)]
		public string ZimbraAdminName
		{
			get => bqk;
			set => bqk = value;
		}

		[ZimbraSetting(Encrypt = true, Sanitize = true)]
		public string ZimbraAdminPassword
		{
			get => bql;
			set => bql = value;
		}

		[ReportingLayout("Test Email Address", "Source Platform Server Settings", 52)]
		[ZimbraSetting(Sanitize = true)]
		public string ZimbraTestUserName
		{
			get => bqm;
			set => bqm = value;
		}

		[ZimbraSetting]
		[ReportingLayout("Domain", "Source Platform Server Settings", 53)]
		public string ZimbraDomain
		{
			get => bqn;
			set => bqn = value;
		}

		//FileSystem Server Settings

		[FileSystemSetting]
		[ReportingLayout("FileSystem ActiveDirectory Domain", "Source Platform Server Settings", 100f)]
		public string FileSystemActiveDirectoryDomain
		{
			get => bqo;
			set => bqo = value;
		}

		#region "Dropbox Export Connection Settings"

		/// <summary>
		/// Dropbox export settings sit in Source Platform Server Settings. Retry Count, Team
		/// Folders Owner and Maximum Results Per Request all share ordering value 65, after Test
		/// User Name at 64.
		/// </summary>
		[DropboxExportSetting]
		[ReportingLayout("Timeout", "Source Platform Server Settings", 66)]
		public int DropboxTimeoutExport
		{
			get => bqp;
			set => bqp = value;
		}

		/// <summary>
		/// The export access token is flagged Encrypt and Sanitize and has no layout entry.
		/// </summary>
		[DropboxExportSetting(Encrypt = true, Sanitize = true)]
		public string DropboxTeamMemberFileAccessTokenExport
		{
			get => bqq;
			set => bqq = value;
		}

		[DropboxExportSetting]
		[ReportingLayout("Retry Count", "Source Platform Server Settings", 65)]
		public int DropboxRetryCountExport
		{
			get => bqr;
			set => bqr = value;
		}

		[ReportingLayout("Test User Name", "Source Platform Server Settings", 64)]
		[DropboxExportSetting(Sanitize = true)]
		public string DropboxTestUserNameExport
		{
			get => bqs;
			set => bqs = value;
		}

		[DropboxExportSetting(Sanitize = true)]
		[ReportingLayout("Team Folders Owner", "Source Platform Server Settings", 65)]
		public string DropboxTeamFolderOwnerExport
		{
			get => bqt;
			set => bqt = value;
		}

		[ReportingLayout("Maximum Results Per Request", "Source Platform Server Settings", 65)]
		[DropboxExportSetting]
		public int DropboxMaximumResultsPerRequestExport
		{
			get => bqu;
			set => bqu = value;
		}

		#endregion

		#region "Dropbox Import Connection Settings"

		/// <summary>
		/// Import-side Dropbox settings use the Destination Platform Migration Settings section
		/// rather than a Server Settings section. Most of them share ordering value 64 or 65.
		/// </summary>
		[DropboxImportSetting]
		[ReportingLayout("Retry Count", "Destination Platform Migration Settings", 65)]
		public int DropboxRetryCount
		{
			get => bqv;
			set => bqv = value;
		}

		[DropboxImportSetting]
		[ReportingLayout("Test User Name", "Destination Platform Migration Settings", 64)]
		public string DropboxTestUserName
		{
			get => bqw;
			set => bqw = value;
		}

		[DropboxImportSetting]
		[ReportingLayout("Test Team Folder", "Destination Platform Migration Settings", 64)]
		public string DropboxTestTeamFolder
		{
			get => bqx;
			set => bqx = value;
		}

		[DropboxImportSetting]
		[ReportingLayout("Admin Email", "Destination Platform Migration Settings", 64)]
		public string DropboxAdminEmail
		{
			get => bqy;
			set => bqy = value;
		}

		[DropboxImportSetting]
		[ReportingLayout("Domain", "Destination Platform Migration Settings", 64)]
		public string DropboxDomain
		{
			get => bqz;
			set => bqz = value;
		}

		/// <summary>
		/// This is the only import-side Dropbox setting flagged Encrypt and Sanitize. It still has
		/// a layout entry, at 406.0, well after the 64–65 values of its neighbours.
		/// </summary>
		[ReportingLayout("Authorisation Code", "Destination Platform Migration Settings", 406.0f)]
		[DropboxImportSetting(Encrypt = true, Sanitize = true)]
		public string DropboxAuthorisationCode
		{
			get => bra;
			set => bra = value;
		}

		[DropboxImportSetting]
		[ReportingLayout("Maximum Results Per Request", "Destination Platform Migration Settings", 65)]
		public int DropboxMaximumResultsPerRequest
		{
			get => brb;
			set => brb = value;
		}

		[DropboxImportSetting]
		[ReportingLayout("File Modified Notification", "Destination Platform Migration Settings", 65)]
		public bool DropboxSendEmailNotification
		{
			get => brc;
			set => brc = value;
		}

		[ReportingLayout("Batch Complete Timeout Check", "Destination Platform Migration Settings", 65)]
		[DropboxImportSetting]
		public int DropboxBatchTimeoutCheck
		{
			get => brd;
			set => brd = value;
		}

		/// <summary>
		/// Folder and file batch sizes are separate values. Nothing here relates or bounds them, so
		/// a batch size of zero is accepted by the setter.
		/// </summary>
		[ReportingLayout("Folder Batch Size", "Destination Platform Migration Settings", 65)]
		[DropboxImportSetting]
		public int DropboxFolderBatchSize
		{
			get => bre;
			set => bre = value;
		}

		[DropboxImportSetting]
		[ReportingLayout("File Batch Size", "Destination Platform Migration Settings", 65)]
		public int DropboxFileBatchSize
		{
			get => brf;
			set => brf = value;
		}

		/// <summary>
		/// Carries only the DropboxImportSetting marker, with no flags and no layout entry.
		/// </summary>
		[DropboxImportSetting]
		public string DropboxTeamMemberFileAccessToken
		{
			get => brg;
			set => brg = value;
		}

		#endregion

		#region "Box Import Connection Settings"

		/// <summary>
		/// Box import settings take ordering values 400 to 407 in Destination Platform Server
		/// Settings. Value 405 does not appear because BoxRedirectUri has no layout entry.
		/// </summary>
		[Box]
		[ReportingLayout("Box Client Id", "Destination Platform Server Settings", 400f)]
		public string BoxClientId
		{
			get => bjt;
			set => bjt = value;
		}

		/// <summary>
		/// The client secret is flagged Encrypt and Sanitize yet still has a layout entry, whereas
		/// BoxClientSecretExport has none.
		/// </summary>
		[Box(Encrypt = true, Sanitize = true)]
		[ReportingLayout("Box Client Secret", "Destination Platform Server Settings", 401f)]
		public string BoxClientSecret
		{
			get => bju;
			set => bju = value;
		}

		[Box(Sanitize = true)]
		[ReportingLayout("Box Admin Email", "Destination Platform Server Settings", 402f)]
		public string BoxAdminEmail
		{
			get => brh;
			set => brh = value;
		}

		[ReportingLayout("Box RetryCount", "Destination Platform Server Settings", 403f)]
		[Box]
		public int BoxRetryCount
		{
			get => bri;
			set => bri = value;
		}

		[ReportingLayout("Box Timeout", "Destination Platform Server Settings", 404f)]
		[Box]
		public int BoxTimeout
		{
			get => brj;
			set => brj = value;
		}

		[Box]
		public string BoxRedirectUri
		{
			get => brk;
			set => brk = value;
		}

		[Box]
		[ReportingLayout("Box AuthorisationCode", "Destination Platform Server Settings", 406f)]
		public string BoxAuthorisationCode
		{
			get => brl;
			set => brl = value;
		}

		[Box(Sanitize = true)]
		[ReportingLayout("Box TestUserName", "Destination Platform Server Settings", 407f)]
		public string BoxTestUserName
		{
			get => brm;
			set => brm = value;
		}

		#endregion

		#region "Box Export Connection Settings"

		/// <summary>
		/// Box export settings mirror the import ones under an Export suffix, each with its own
		/// backing field, so source and destination Box connections are configured independently.
		/// Their ordering values run from 67 to 73, and Admin Email and Authorisation Code share
		/// 69.
		/// </summary>
		[ReportingLayout("Client Id", "Source Platform Server Settings", 67)]
		[BoxExportSetting]
		public string BoxClientIdExport
		{
			get => bjv;
			set => bjv = value;
		}

		[BoxExportSetting(Encrypt = true, Sanitize = true)]
		public string BoxClientSecretExport
		{
			get => brn;
			set => brn = value;
		}

		[BoxExportSetting(Sanitize = true)]
		[ReportingLayout("Admin Email", "Source Platform Server Settings", 69)]
		public string BoxAdminEmailExport
		{
			get => bro;
			set => bro = value;
		}

		[ReportingLayout("Retry Count", "Source Platform Server Settings", 73)]
		[BoxExportSetting]
		public int BoxRetryCountExport
		{
			get => brp;
			set => brp = value;
		}

		[BoxExportSetting]
		[ReportingLayout("Timeout", "Source Platform Server Settings", 71)]
		public int BoxTimeoutExport
		{
			get => brq;
			set => brq = value;
		}

		[ReportingLayout("Redirect Uri", "Source Platform Server Settings", 68)]
		[BoxExportSetting]
		public string BoxRedirectUriExport
		{
			get => brr;
			set => brr = value;
		}

		[BoxExportSetting]
		[ReportingLayout("Authorisation Code", "Source Platform Server Settings", 69)]
		public string BoxAuthorisationCodeExport
		{
			get => brs;
			set => brs = value;
		}

		[BoxExportSetting(Sanitize = true)]
		[ReportingLayout("Test User Name", "Source Platform Server Settings", 70)]
		public string BoxTestUserNameExport
		{
			get => brt;
			set => brt = value;
		}

		#endregion

		#region "Box"

		/// <summary>
		/// These Box properties carry no platform marker or layout attribute, unlike the Box
		/// connection settings above.
		/// </summary>
		public bool BoxAddUser
		{
			get => bru;
			set => bru = value;
		}

		public bool BoxSuppressNotifications
		{
			get => brv;
			set => brv = value;
		}

		/// <summary>
		/// This is the only setter here that alters its input. value?.Trim() keeps null as null and
		/// strips surrounding whitespace, so " example.com " is stored as "example.com" and an
		/// all-space value becomes empty.
		/// </summary>
		public string BoxEmailDomain
		{
			get => bjx;
			set => bjx = value?.Trim();
		}

		/// <summary>
		/// Stored as a long rather than an int, so values beyond 2,147,483,647 fit. No unit is
		/// fixed here.
		/// </summary>
		public long BoxUserSpace
		{
			get => brw;
			set => brw = value;
		}

		public bool BoxCanSeeManagedUsers
		{
			get => brx;
			set => brx = value;
		}

		public bool BoxIsExemptFromDeviceLimits
		{
			get => bry;
			set => bry = value;
		}

		public bool BoxIsExemptFromLoginVerification
		{
			get => brz;
			set => brz = value;
		}

		#endregion

		#region "SharePoint On Premise"

		/// <summary>
		/// SharePoint on premise export settings start the Source Platform Server Settings ordering
		/// at 1. Domain Name and Central Administration Url both sit at 3, and 2 and 9 do not
		/// appear among them.
		/// </summary>
		[SharePointOnPremiseExportSetting(Sanitize = true)]
		[ReportingLayout("Admin Name", "Source Platform Server Settings", 1)]
		public string SharePointOnPremiseAdminNameExport
		{
			get => bsa;
			set => bsa = value;
		}

		[SharePointOnPremiseExportSetting(Encrypt = true, Sanitize = true)]
		public string SharePointOnPremiseAdminPasswordExport
		{
			get => bsb;
			set => bsb = value;
		}

		[ReportingLayout("Domain Name", "Source Platform Server Settings", 3f)]
		[SharePointOnPremiseExportSetting]
		public string SharePointOnPremiseDomainNameExport
		{
			get => bsc;
			set => bsc = value;
		}

		[SharePointOnPremiseExportSetting(Sanitize = true)]
		[ReportingLayout("Central Administration Url", "Source Platform Server Settings", 3f)]
		public string SharePointOnPremiseCentralAdministrationUrlExport
		{
			get => bsd;
			set => bsd = value;
		}

		[ReportingLayout("Test Username", "Source Platform Server Settings", 4)]
		[SharePointOnPremiseExportSetting(Sanitize = true)]
		public string SharePointOnPremiseTestUserNameExport
		{
			get => bse;
			set => bse = value;
		}

		[ReportingLayout("Test Team Site", "Source Platform Server Settings", 5)]
		[SharePointOnPremiseExportSetting(Sanitize = true)]
		public string SharePointOnPremiseTestTeamSiteExport
		{
			get => bsf;
			set => bsf = value;
		}

		[ReportingLayout("My Sites Url", "Source Platform Server Settings", 6)]
		[SharePointOnPremiseExportSetting(Sanitize = true)]
		public string SharePointOnPremiseMySiteUrlExport
		{
			get => bsg;
			set => bsg = value;
		}

		[ReportingLayout("Retry Count", "Source Platform Server Settings", 7)]
		[SharePointOnPremiseExportSetting]
		public int SharePointOnPremiseRetryCountExport
		{
			get => bsh;
			set => bsh = value;
		}

		[SharePointOnPremiseExportSetting]
		[ReportingLayout("Timeout", "Source Platform Server Settings", 8)]
		public int SharePointOnPremiseTimeoutExport
		{
			get => bsi;
			set => bsi = value;
		}

		[SharePointOnPremiseExportSetting(Sanitize = true)]
		[ReportingLayout("Team Sites Url", "Source Platform Server Settings", 10)]
		public string SharePointOnPremiseTeamSiteUrlExport
		{
			get => bsj;
			set => bsj = value;
		}

		/// <summary>
		/// Batch Size and Sharing move to the Source Platform Migration Settings section,
		/// continuing the numbering at 11 and 12.
		/// </summary>
		[SharePointOnPremiseExportSetting]
		[ReportingLayout("Batch Size", "Source Platform Migration Settings", 11)]
		public int SharePointOnPremiseBatchSizeExport
		{
			get => bsk;
			set => bsk = value;
		}

		[SharePointOnPremiseExportSetting]
		[ReportingLayout("Sharing", "Source Platform Migration Settings", 12)]
		public DocumentEmailSharingType SharePointOnPremiseDocumentSharingType
		{
			get => bsl;
			set => bsl = value;
		}

		/// <summary>
		/// Has no attributes, unlike the surrounding SharePoint on premise export settings.
		/// </summary>
		public bool SharePointOnPremiseIncludeSubSiteCollections
		{
			get => bsm;
			set => bsm = value;
		}

		/// <summary>
		/// Placed under Document Options at 136. The setter stores the list reference itself, so
		/// later changes made through the caller's reference show through the getter, and null is
		/// kept as given.
		/// </summary>
		[SharePointOnPremiseExportSetting]
		[ReportingLayout("Document BaseTemplate IDs", "Document Options", 136f)]
		public List<string> SharePointOnPremiseDocumentLibraryBaseTemplateExport
		{
			get => bsn;
			set => bsn = value;
		}

		#endregion

		#region "Consumer Gmail"

		/// <summary>
		/// Each consumer mail account pairs a user name that has a layout entry with a password
		/// flagged Encrypt and Sanitize that has none. The Gmail, Outlook and Yahoo user names take
		/// ordering values 57, 58 and 59.
		/// </summary>
		[ReportingLayout("User Name", "Source Platform Server Settings", 57)]
		[ConsumerGmailSetting(Sanitize = true)]
		public string ConsumerGmailName
		{
			get => bso;
			set => bso = value;
		}

		[ConsumerGmailSetting(Encrypt = true, Sanitize = true)]
		public string ConsumerGmailPassword
		{
			get => bsp;
			set => bsp = value;
		}

		#endregion

		#region "Consumer Outlook"

		[ReportingLayout("User Name", "Source Platform Server Settings", 58)]
		[ConsumerOutlookSetting(Sanitize = true)]
		public string ConsumerOutlookName
		{
			get => bsq;
			set => bsq = value;
		}

		[ConsumerOutlookSetting(Encrypt = true, Sanitize = true)]
		public string ConsumerOutlookPassword
		{
			get => bsr;
			set => bsr = value;
		}

		#endregion

		#region "Consumer Yahoo"

		[ConsumerYahooSetting(Sanitize = true)]
		[ReportingLayout("User Name", "Source Platform Server Settings", 59)]
		public string ConsumerYahooName
		{
			get => bss;
			set => bss = value;
		}

		[ConsumerYahooSetting(Encrypt = true, Sanitize = true)]
		public string ConsumerYahooPassword
		{
			get => bst;
			set => bst = value;
		}

		#endregion

		#endregion

		#region "Global Settings"

		#region "Google Vault"

		/// <summary>
		/// Partition size and data scope carry no attributes, while the Google Vault export
		/// settings below are marked GoogleVaultSetting with ordering values 67 to 71.
		/// </summary>
		public GoogleVaultExportPartitionSizes GoogleVaultExportPartitionSize
		{
			get => bsu;
			set => bsu = value;
		}

		public GoogleVaultExportDataScopeTypes GoogleVaultExportDataScope
		{
			get => bsv;
			set => bsv = value;
		}

		[ReportingLayout("Polling Interval", "Source Platform Migration Settings", 67)]
		[GoogleVaultSetting]
		public int GoogleVaultExportPollingInterval
		{
			get => bsw;
			set => bsw = value;
		}

		[GoogleVaultSetting]
		[ReportingLayout("Search Term", "Source Platform Migration Settings", 68)]
		public string GoogleVaultExportMailSearchTerm
		{
			get => bsx;
			set => bsx = value;
		}

		[ReportingLayout("Concurrent Download Limit", "Source Platform Migration Settings", 69)]
		[GoogleVaultSetting]
		public int GoogleVaultExportConcurrentDownloadLimit
		{
			get => bsy;
			set => bsy = value;
		}

		[ReportingLayout("Search TimeZone", "Source Platform Migration Settings", 70)]
		[GoogleVaultSetting]
		public string GoogleVaultExportTimeZone
		{
			get => bsz;
			set => bsz = value;
		}

		[ReportingLayout("Preserve Matters On Completion", "Source Platform Migration Settings", 71)]
		[GoogleVaultSetting]
		public bool GoogleVaultExportPreserveMattersOnCompletion
		{
			get => bta;
			set => bta = value;
		}

		/// <summary>
		/// Archive settings carry both the GlobalSetting and GoogleVaultArchive markers. Their
		/// ordering puts Archive Labelling at 188, this label at 190 and Auto Generate Missing
		/// Message Ids at 191.
		/// </summary>
		[ReportingLayout("Archive Label", "Source Platform Migration Settings", 190)]
		[GlobalSetting]
		[GoogleVaultArchive]
		public string GoogleVaultArchiveLabel
		{
			get => btb;
			set => btb = value;
		}

		[ReportingLayout("Archive Labelling", "Source Platform Migration Settings", 188)]
		[GlobalSetting]
		[GoogleVaultArchive]
		public GoogleVaultArchiveDestinationFolderType GoogleVaultArchiveDestinationFolderType
		{
			get => btc;
			set => btc = value;
		}

		[ReportingLayout("Auto Generate Missing Message Ids", "Source Platform Migration Settings", 191)]
		[GlobalSetting]
		[GoogleVaultArchive]
		public bool GoogleVaultArchiveAutoMessageIds
		{
			get => btd;
			set => btd = value;
		}

		/// <summary>
		/// Marked GlobalSetting and FileSystem rather than GoogleVaultArchive, and placed at 538.0.
		/// Like the other list settings, it keeps the caller's list reference as given.
		/// </summary>
		[ReportingLayout("Google Vault Special Folder Names", "Source Platform Migration Settings", 538.0f)]
		[GlobalSetting]
		[FileSystem]
		public List<string> GoogleVaultArchiveSpecialFolderNames
		{
			get => bte;
			set => bte = value;
		}

		/// <summary>
		/// The format type has no attributes, unlike the archive settings above it.
		/// </summary>
		public GoogleVaultArchiveFormatType GoogleVaultArchiveFormatType
		{
			get => btf;
			set => btf = value;
		}

		#endregion

		/// <summary>
		/// Both Office 365 group settings share ordering value 190 in Source Platform Migration
		/// Settings, the same as GoogleVaultArchiveLabel. The number alone therefore does not fix
		/// their relative order.
		/// </summary>
		[ReportingLayout("Export Channel Message Type", "Source Platform Migration Settings", 190)]
		[GlobalSetting]
		[Office365Group]
		public ExportChatMessage ExportChannelMessageType
		{
			get => btg;
			set => btg = value;
		}

		[ReportingLayout("Create Office365 Group", "Source Platform Migration Settings", 190)]
		[GlobalSetting]
		[Office365Group]
		public bool CreateOffice365Group
		{
			get => bth;
			set => bth = value;
		}

		#endregion
	}
}
