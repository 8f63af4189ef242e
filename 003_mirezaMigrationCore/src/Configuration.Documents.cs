/*
 * Holds document, Drive, shared drive, Zimbra, history and identity settings of the migration
 * configuration as public properties over private backing fields. Attributes mark each setting as
 * global, give it a reporting label, section and number, and name the platforms it concerns. Three
 * getters are constant, and LicenseKey normalises its input. The methods at the end derive values
 * from the selected platforms: MigrationPlatformImport drives the Exchange WS checks, message size
 * limit, admin import name and appointment attachment choice, MigrationPlatform drives the export
 * and SharePoint checks, and bji drives the license domain, all read afresh at each call.
 */
using mireza.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>
        /// List of AD accounts to exclude from what was returned by Active Directory
        /// </summary>
        /// 
        [GlobalSetting]
        [ReportingLayout("Excluded Active Directory Accounts", "Source Platform Migration Settings", 182)]
        [FileSystem]
        public List<string> DocumentsExcludedActiveDirectoryAccounts { get { return ccy; } set { ccy = value; } }


        /// <summary>
        /// Every setter in this file stores its value unchanged, with no range, null or duplicate
        /// check, except LicenseKey's, which turns null into an empty string. Attribute order also
        /// differs from property to property and carries no meaning in C#.
        /// </summary>
        [FileSystem]
        [ReportingLayout("Set Migrating User as Owner", "Source Platform Migration Settings", 181)]
        [GlobalSetting]
        public bool DocumentsSetMigratingUserAsOwner { get { return ccz; } set { ccz = value; } }


        [GlobalSetting]
        [FileSystem]
        [ReportingLayout("Resolve Email Addresses", "Source Platform Migration Settings", 180)]
        public bool DocumentsResolveAdEmailAddresses { get { return cda; } set { cda = value; } }


        /// <summary>
        /// Carries GlobalSetting and a Document Options layout but no platform attribute, unlike
        /// the three FileSystem settings above it.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Documents Top Level Folder", "Document Options", 651)]
        public bool DocumentsTopLevelFolder { get { return cdb; } set { cdb = value; } }


        // Email Options
        [ReportingLayout("File Extensions (Email Attachments)", "Document Options - Email Attachments", 118)]
        [GlobalSetting]
        public List<string> DocumentsEmailExtensions { get { return cdc; } set { cdc = value; } }
        /// <summary>
        /// The naming scheme is a DocumentCollectionType enum in cdd, while DocumentsCollectionName
        /// below holds the label text in cde; both are tagged GoogleApps.
        /// </summary>
        [ReportingLayout("Collection Naming Scheme", "Destination Platform Migration Settings", 212)]
        [GlobalSetting]
        [GoogleApps]
        public DocumentCollectionType DocumentsCollectionType { get { return cdd; } set { cdd = value; } }

        /// <summary>
        /// A string setting, so null or empty values are kept as given; only LicenseKey normalises
        /// its input.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Collection Label", "Destination Platform Migration Settings", 213)]
        [GoogleApps]
        public string DocumentsCollectionName { get { return cde; } set { cde = value; } }

        /// <summary>
        /// Although it sits among the document settings, this flag has no Documents prefix; it is
        /// backed by cdf and tagged GoogleApps, and its reporting number 213 is the same as
        /// DocumentsCollectionName's.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Used Cached Item Mappings", "Destination Platform Migration Settings", 213)]
        [GoogleApps]
        public bool UseCachedItemMappings { get { return cdf; } set { cdf = value; } }

        /// <summary>
        /// How to handle Email attachments
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Email Attachment Document Migration", "Document Options - Email Attachments", 114)]
        public DocumentMigrationType DocumentsMigrationType { get { return cdg; } set { cdg = value; } }

        /// <summary>
        /// Modify message content with links / information on the document holding this attachment
        /// </summary>
        [ReportingLayout("Add Document Links", "Document Options - Email Attachments", 116)]
        [GlobalSetting]
        public bool DocumentsModifyMessages { get { return cdh; } set { cdh = value; } }

        /// <summary>
        /// Independent of DocumentsModifyMessages above: each has its own field (cdi and cdh), so
        /// the two flags can be set in any combination.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Drop Migrated Attachments", "Document Options - Email Attachments", 117)]
        public bool DocumentsDropAttachments { get { return cdi; } set { cdi = value; } }

        /// <summary>
        /// Email Sharing Defaults.  These can be over-ridden on legacy platforms.
        /// e.g. GMail export permissions are returned specific to the acl of the user
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Email Attachment Document Sharing", "Document Options - Email Attachments", 115)]
        public DocumentEmailSharingType DocumentEmailSharingType { get { return cdj; } set { cdj = value; } }

        /// <summary>
        /// DocumentFileSystemSharingType, BoxDocumentSharingType and DropboxDocumentSharingType
        /// reuse the DocumentEmailSharingType enum of the email attachment setting above, but each
        /// has its own field (cdk, cdl, cdm), so each source can be set on its own.
        /// </summary>
        [FileSystem]
        [ReportingLayout("File System Document Sharing", "Source Platform Migration Settings", 182)]
        [GlobalSetting]
        public DocumentEmailSharingType DocumentFileSystemSharingType { get { return cdk; } set { cdk = value; } }

        /// <summary>
        /// Tagged Box rather than FileSystem, so it is the Box counterpart of the file system
        /// sharing setting above.
        /// </summary>
        [ReportingLayout("Box Document Sharing", "Source Platform Migration Settings", 185)]
        [Box]
        [GlobalSetting]
        public DocumentEmailSharingType BoxDocumentSharingType { get { return cdl; } set { cdl = value; } }

        /// <summary>
        /// Tagged Dropbox; its reporting number 183 lies between those of the file system and Box
        /// sharing settings (182 and 185), though it is declared after both.
        /// </summary>
        [ReportingLayout("Dropbox Document Sharing", "Source Platform Migration Settings", 183)]
        [GlobalSetting]
        [Dropbox]
        public DocumentEmailSharingType DropboxDocumentSharingType { get { return cdm; } set { cdm = value; } }

        /// <summary>
        /// An int, so the value it holds is capped at int range; DocumentsForceRemigrationOver
        /// further down is a long.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Documents Attachments OverSize", "Document Options - Email Attachments", 585)]
        public int DocumentsAttachmentsOverSize { get { return cdn; } set { cdn = value; } }

        /// <summary>
        /// Which folder to put oversized Attachments in (used only when we're moving oversize attachments
        /// </summary>
        [ReportingLayout("Oversized Attachments Folder", "Document Options - Email Attachments", 585)]
        [GlobalSetting]
        public string OversizedAttachmentsFolder { get { return cdo; } set { cdo = value; } }

        /// <summary>
        /// ExportGooglePreserveDocumentDate and ImportGooglePreserveDocumentDate share the label
        /// Google Preserve Document Date; only the section (Source or Destination) and their fields
        /// cdp and cdq tell them apart.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Google Preserve Document Date", "Source Platform Migration Settings", 586)]
        public bool ExportGooglePreserveDocumentDate { get { return cdp; } set { cdp = value; } }

        [GoogleApps]
        [GlobalSetting]
        [ReportingLayout("Google Preserve Document Date", "Destination Platform Migration Settings", 587)]
        public bool ImportGooglePreserveDocumentDate { get { return cdq; } set { cdq = value; } }

        /// <summary>
        /// The third layout argument is a float, so fractional values such as 587.1f can fall
        /// between whole numbers already used nearby.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Allow Non-Google Sharing", "Destination Platform Migration Settings", 587.1f)]
        public bool ImportGoogleAllowNonAccountSharing { get { return cdr; } set { cdr = value; } }

        /// <summary>
        /// Named ImportGoogle but reported under Source Platform Migration Settings, so trace it by
        /// property name rather than by section.
        /// </summary>
        [GoogleApps]
        [GlobalSetting]
        [ReportingLayout("Allow Alternate Item Ownership", "Source Platform Migration Settings", 587.2f)]
        public bool ImportGoogleAllowAlternateUser { get { return cds; } set { cds = value; } }

        /// <summary>
        /// These Google source flags are each backed by their own field (cdt through cdy), and
        /// nothing in this file ties one to another, so any combination can be stored.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Migrate All Drive Items", "Source Platform Migration Settings", 588)]
        [GoogleApps]
        public bool GoogleMigrateAllDriveItems { get { return cdt; } set { cdt = value; } }

        [GlobalSetting]
        [ReportingLayout("Check External Drive Sharing", "Source Platform Migration Settings", 588)]
        [GoogleApps]
        public bool GoogleCheckDomainSharing { get { return cdu; } set { cdu = value; } }

        [ReportingLayout("Migrate Items Only From Listed Users", "Source Platform Migration Settings", 588.1f)]
        [GlobalSetting]
        [GoogleApps]
        public bool GoogleMigrateItemsFromListedUsers { get { return cdv; } set { cdv = value; } }

        [ReportingLayout("Migrate Non-Owned Folder Contents", "Source Platform Migration Settings", 588.2f)]
        [GlobalSetting]
        [GoogleApps]
        public bool GoogleMigrateNonOwnedFolderContents { get { return cdw; } set { cdw = value; } }

        [ReportingLayout("Migrate Orphaned Folders", "Source Platform Migration Settings", 588.1f)]
        [GlobalSetting]
        [GoogleApps]
        public bool GoogleMigrateOrphanedFolders { get { return cdx; } set { cdx = value; } }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Ignore Shared Drive file ACLs", "Source Platform Migration Settings", 588.1f)]
        public bool GoogleIgnoreSharedDriveFileAcls { get { return cdy; } set { cdy = value; } }

        /// <summary>
        /// Sets the API to use for google email export.  
        /// </summary>
        public GoogleExportEmailApi GoogleExportEmailApi { get { return cdz; } private set { cdz = value; } }

        /// <summary>
        /// Delta migration is a plain flag in cea; DocumentsForceRemigrationOver below shares its
        /// number 137.500f and holds a long in ceb, so values past the int range are accepted.
        /// </summary>
        [ReportingLayout("Enable Drive Delta Migrations", "Document Options", 137.500f)]
        [GlobalSetting]
        public bool DocumentsEnableDeltaDriveMigration { get { return cea; } set { cea = value; } }

        [ReportingLayout("Force Drive Remigrations Over Size", "Document Options", 137.500f)]
        [GlobalSetting]
        public long DocumentsForceRemigrationOver { get { return ceb; } set { ceb = value; } }

        //https://developers.google.com/admin-sdk/reports/v1/reference/activities/list
        [ReportingLayout("Google Migrate Chats", "Source Platform Migration Settings", 590)]
        [GoogleApps]
        [GlobalSetting]
        public bool GoogleExportMigrateChats { get { return cec; } set { cec = value; } }

        /// <summary>
        /// A separate flag from GoogleExportMigrateChats above, with its own field ced, so hangout
        /// links can be toggled apart from chats.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Google Migrate Hangout Links", "Source Platform Migration Settings", 590.1f)]
        public bool GoogleExportMigrateHangoutLinks { get { return ced; } set { ced = value; } }

        /// <summary>
        /// Free text stored unchanged; null is accepted.
        /// </summary>
        [ReportingLayout("Google Chats Label", "Source Platform Migration Settings", 591)]
        [GoogleApps]
        [GlobalSetting]
        public string GoogleExportChatsLabel { get { return cee; } set { cee = value; } }

        /// <summary>
        /// ExportGoogleDriveMaxItems and ImportGoogleDriveMaxItems share the label Maximum Results
        /// Per Request and differ only by section and field (cef and ceg), so each direction has
        /// its own limit.
        /// </summary>
        [GoogleApps]
        [GlobalSetting]
        [ReportingLayout("Maximum Results Per Request", "Source Platform Migration Settings", 592)]
        public int ExportGoogleDriveMaxItems { get { return cef; } set { cef = value; } }

        [ReportingLayout("Maximum Results Per Request", "Destination Platform Migration Settings", 593)]
        [GoogleApps]
        [GlobalSetting]
        public int ImportGoogleDriveMaxItems { get { return ceg; } set { ceg = value; } }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Export Drive File Comments", "Source Platform Migration Settings", 592)]
        public bool GoogleExportDriveFileComments { get { return ceh; } set { ceh = value; } }

        // 20 is the minimum for the google API.
        [GlobalSetting]
        [ReportingLayout("Comments Maximum Results Per Request", "Source Platform Migration Settings", 592)]
        [GoogleApps]
        public int GoogleExportDriveCommentsMaxItems { get { return cei; } set { cei = value; } }

        [GlobalSetting]
        [ReportingLayout("Send Batch Permissions", "Destination Platform Migration Settings", 593.1f)]
        [GoogleApps]
        public bool ImportGoogleBatchPermissions { get { return cej; } set { cej = value; } }

        [GoogleApps]
        [ReportingLayout("Color Categorized Appointments", "Destination Platform Migration Settings", 594)]
        [GlobalSetting]
        public bool GoogleColoredCategories { get { return cek; } set { cek = value; } }


        /// <summary>
        /// Migrate attachments to appointment items
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Migrate Attachments", "Destination Platform Migration Settings", 594.1f)]
        [GoogleApps]
        public bool MigrateGoogleApointmentAttachments { get { return cel; } set { cel = value; } }

        [GoogleApps]
        [ReportingLayout("Google Export Strip Test Domain", "Source Platform Migration Settings", 594.2f)]
        [GlobalSetting]
        public bool GoogleExportStripTestDomain { get { return cem; } set { cem = value; } }

        /// <summary>
        /// Reported with the email attachment options and tagged only GlobalSetting, unlike
        /// MigrateGoogleApointmentAttachments just above, which also carries GoogleApps.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Appointment Attachment Document Sharing", "Document Options - Email Attachments", 594.2f)]
        public bool GoogleApointmentAttachmentSharing { get { return cen; } set { cen = value; } }

        /// <summary>
        /// Listed under Calendar Options, a section no other property in this file uses.
        /// </summary>
        [ReportingLayout("Send Calendar Sharing Notifications", "Calendar Options", 594.3f)]
        [GlobalSetting]
        public bool SendCalendarSharingNotifications { get { return ceo; } set { ceo = value; } }

        // not user settable
        public bool DocumentsOptimisedAclCheck { get { return true; } }

        // not user settable
        public bool DocumentsOwnedOnly { get { return true; } }

        // not user settable
        public bool DocumentsProcessFiles { get { return true; } }
        /// <summary>
        /// The three getters above always return true and have no setter and no backing field, so
        /// they cannot be changed. DocumentsMaintainV1Compat, by contrast, is stored in cep and
        /// settable, yet carries neither GlobalSetting nor ReportingLayout.
        /// </summary>
        public bool DocumentsMaintainV1Compat { get { return cep; } set { cep = value; } }


        [ReportingLayout("Migrate all Attachments for Oversized Messages", "Document Options - Email Attachments", 119)]
        [GlobalSetting]
        public bool DocumentsStripAllWhenOversized { get { return ceq; } set { ceq = value; } }


        /// <summary>
        /// DocumentsAllowMultiServer in cer is independent of MultiServerMigration further down,
        /// which lives in its own field cfw and has no layout attribute.
        /// </summary>
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Multi-Server Drive Migration", "Destination Platform Migration Settings", 595)]
        public bool DocumentsAllowMultiServer { get { return cer; } set { cer = value; } }


        [ReportingLayout("Drive Locks from Listed Users", "Destination Platform Migration Settings", 595.1f)]
        [GlobalSetting]
        [GoogleApps]
        public bool DocumentsUserListLockUsers { get { return ces; } set { ces = value; } }

        /// <summary>
        /// DocumentsThreadCount is backed by bjr, and zero or negative counts are stored as given.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Documents Thread Count", "Other Options", 596)]
        public int DocumentsThreadCount { get { return bjr; } set { bjr = value; } }

        /// <summary>
        /// The TeamDrive properties from here on are labelled Shared Drive in their layout
        /// attributes, so label text and property name differ; all of them share the number 596, as
        /// does DocumentsThreadCount.
        /// </summary>
        [ReportingLayout("Shared Drive File Permissions", "Other Options", 596)]
        [GlobalSetting]
        public GoogleSharedDriveFilePermissionsModel TeamDriveFilePermissions { get { return cet; } set { cet = value; } }

        [GlobalSetting]
        [ReportingLayout("Shared Drive Folder Permissions", "Other Options", 596)]
        public GoogleSharedDriveFolderPermissionsModel TeamDriveFolderPermissions { get { return ceu; } set { ceu = value; } }

        [ReportingLayout("Write Shared Drive Permissions CSV", "Other Options", 596)]
        [GlobalSetting]
        public bool TeamDriveWritePermissionsCsv { get { return cev; } set { cev = value; } }

        /// <summary>
        /// A list of organizers in cew; RemoveTeamDriveDefaultOrganizers below is a separate flag
        /// in cez, so the list keeps its contents whichever way that flag is set.
        /// </summary>
        [ReportingLayout("Shared Drive Default Organizers", "Other Options", 596)]
        [GlobalSetting]
        public List<string> TeamDriveDefaultOrganizers { get { return cew; } set { cew = value; } }

        [GlobalSetting]
        [ReportingLayout("Shared Drive Domain Migration Operation", "Other Options", 596)]
        public GoogleSharedDriveDomainMigrationOperation TeamDriveDomainMigrationOperation { get { return cex; } set { cex = value; } }

        [GlobalSetting]
        [ReportingLayout("Notify Sharing Link Members", "Other Options", 596)]
        public bool NotifySharingLinkMembers { get { return cey; } set { cey = value; } }

        [ReportingLayout("Remove Shared Drive Default Organizers", "Other Options", 596)]
        [GlobalSetting]
        public bool RemoveTeamDriveDefaultOrganizers { get { return cez; } set { cez = value; } }

        [GlobalSetting]
        [ReportingLayout("Migrate Shared Drive Members", "Other Options", 596)]
        public bool MigrateTeamDriveMembers { get { return cfa; } set { cfa = value; } }

        [ReportingLayout("Item Export Delay", "Other Options", 597)]
        [GlobalSetting]
        public int ItemExportDelay { get { return cfb; } set { cfb = value; } }

        /// <summary>
        /// Tagged GlobalSetting but with no ReportingLayout, so no label, section or number is
        /// attached to it here.
        /// </summary>
        [GlobalSetting]
        public bool SendMigrationData { get { return cfc; } set { cfc = value; } }

        #region Zimbra

        /// <summary>
        /// The Zimbra region holds the Zimbra-tagged settings; LicenseKey also sits inside it but
        /// carries no Zimbra attribute.
        /// </summary>
        [ReportingLayout("Migrate All Group Members", "Source Platform Migration Settings", 172)]
        [GlobalSetting]
        [Zimbra]
        public bool ZimbraExportAllGroupMembers { get { return cfd; } set { cfd = value; } }

        /// <summary>
        /// The four incoming folder flags (mail, contact, calendar, task) each have their own
        /// field, cfe to cfh, so any subset of shared folder kinds can be chosen.
        /// </summary>
        [Zimbra]
        [GlobalSetting]
        [ReportingLayout("Migrate Incoming Shared Email Folders", "Source Platform Migration Settings", 174)]
        public bool ZimbraIncomingMailFolders { get { return cfe; } set { cfe = value; } }

        [GlobalSetting]
        [ReportingLayout("Migrate Incoming Shared Contact Folders", "Source Platform Migration Settings", 173)]
        [Zimbra]
        public bool ZimbraIncomingContactFolders { get { return cff; } set { cff = value; } }

        [ReportingLayout("Migrate Incoming Shared Calendar Folders", "Source Platform Migration Settings", 175)]
        [GlobalSetting]
        [Zimbra]
        public bool ZimbraIncomingAppointmentFolders { get { return cfg; } set { cfg = value; } }

        [ReportingLayout("Migrate Incoming Task Folders", "Source Platform Migration Settings", 599)]
        [GlobalSetting]
        [Zimbra]
        public bool ZimbraIncomingTaskFolders { get { return cfh; } set { cfh = value; } }

        [GlobalSetting]
        [ReportingLayout("Categories", "Source Platform Migration Settings", 176)]
        [Zimbra]
        public bool ZimbraCategories { get { return cfi; } set { cfi = value; } }

        /// <summary>
        /// An int in cfj; any value, including zero or a negative one, is stored as given.
        /// </summary>
        [Zimbra]
        [ReportingLayout("Unavailable Wait", "Source Platform Migration Settings", 177)]
        [GlobalSetting]
        public int ZimbraUnavailableWait { get { return cfj; } set { cfj = value; } }

        [ReportingLayout("Zimbra Direct Mailbox Connection", "Source Platform Migration Settings", 601)]
        [Zimbra]
        [GlobalSetting]
        public bool ZimbraDirectMailboxConnection { get { return cfk; } set { cfk = value; } }

        /// <summary>
        /// Null and empty input both store string.Empty, so after any assignment the getter returns
        /// an empty string rather than null; for example, setting null and reading back gives an
        /// empty string.
        /// </summary>
        [GlobalSetting]
        public string LicenseKey { get { return bjq; } set { bjq = (string.IsNullOrEmpty(value)) ? string.Empty : value; } }

        [ReportingLayout("Zimbra Use Soap Date", "Source Platform Migration Settings", 602)]
        [Zimbra]
        [GlobalSetting]
        public bool ZimbraUseSoapDate { get { return cfl; } set { cfl = value; } }

        #endregion

        /// <summary>
        /// MigrationHistoryLocation is a DatabasePlatform enum in cfm; it and the two int intervals
        /// below are numbered 9 to 11 in General Settings, alongside ApplicationName at 3.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Migration History Storage", "General Settings", 9)]
        public DatabasePlatform MigrationHistoryLocation { get { return cfm; } set { cfm = value; } }

        [ReportingLayout("Migration History Interval", "General Settings", 10)]
        [GlobalSetting]
        public int MigrationHistoryInterval { get { return cfn; } set { cfn = value; } }

        [GlobalSetting]
        [ReportingLayout("Migration Performance Interval", "General Settings", 11)]
        public int MigrationPerformanceStatsInterval { get { return cfo; } set { cfo = value; } }

        /// <summary>
        /// JsonIgnore makes Newtonsoft.Json skip this property on both serialization and
        /// deserialization, so its value never travels with the JSON configuration and must be set
        /// in code.
        /// </summary>
        [JsonIgnore]
        public bool Sanitize { get { return cfp; } set { cfp = value; } }

        /// <summary>
        /// The private setter means only code inside Configuration, across all its partial parts,
        /// can mark it loaded; outside callers can only read it.
        /// </summary>
        public bool Loaded { get { return cfq; } private set { cfq = value; } }

        public bool DefaultProxySettings { get { return cfr; } set { cfr = value; } }

        [ReportingLayout("Application Identifier", "General Settings", 3)]
        [GlobalSetting]
        public string ApplicationName { get { return cfs; } set { cfs = value; } }

        /// <summary>
        /// globally unique ID to track this migration - used when daisychain migrationg
        /// </summary>
        [GlobalSetting]
        public Guid CustomerId { get { return cft; } set { cft = value; } }

        // used to use OAuth in a headless way.  Only used on Googleops
        // dropbox eimports.
        public bool UseOAuth { get { return cfu; } set { cfu = value; } }

        /// <summary>
        /// A plain string property written out with get and set bodies; the setter stores whatever
        /// it is given, including null, in cfv.
        /// </summary>
        public String GoogleExportHttpScheme
        {
            get { return cfv; }
            set { cfv = value; }
        }


        // license test
        public string LicenseDomain
        {
            // Checks the platform in bji against three kinds in order and returns the domain of
            // the first match, so a value that the helper counts under more than one kind takes
            // the earliest branch.
            get
            {
                if (PlatformVersionHelper.IsGoogleImportPlatform(bji))
                {
                    return GMailDomain;
                }
                else if (PlatformVersionHelper.IsExchangeWSImportPlatform(bji))
                {
                    return ExchangeWsDomainName;
                }
                else if (PlatformVersionHelper.IsDropboxImport(bji))
                {
                    return DropboxDomain;
                }

                // When bji matches none of the three checks, GMailDomain is returned as well, so
                // Google and any unmatched platform give the same domain.
                return GMailDomain;
            }
        }

        [GlobalSetting]
        public bool MultiServerMigration { get { return cfw; } set { cfw = value; } }

        /// <summary>
        /// JsonIgnore keeps SlaveSide out of the JSON configuration, so it must be assigned in code
        /// rather than loaded; MultiServerMigration above has no JsonIgnore.
        /// </summary>
        [JsonIgnore]
        public bool SlaveSide { get { return cfx; } set { cfx = value; } }

        public string OriginalConfigLocation { get { return cfy; } set { cfy = value; } }

        /// <summary>
        /// Returns the admin name used for import, with '@' replaced by '_'.
        /// </summary>
        /// <returns></returns>
        public string GetAdminImportName()
        {
            // Any import platform that is not Exchange WS, including Statistics, takes the
            // GMailAdminName branch. Replace swaps every '@', so name@host becomes name_host, and
            // a null name would throw NullReferenceException.
            if (IsExchangeWsImport() == false)
            {
                return GMailAdminName.Replace('@', '_');
            }

            return ExchangeWsAdminName.Replace('@', '_');
        }

        /// <summary>
        /// Picks the size limit by import platform. Statistics is tested first and splits on
        /// groupMigration; other non-Exchange WS platforms then use bjk, and Exchange WS uses
        /// ExchangeWsMaxMessageSize.
        /// </summary>
        public int GetMaxMessageSize(bool groupMigration)
        {
            // Every branch below assigns i, so the initial zero is never returned.
            var i = 0;

            // Statistics is checked first, so its fixed limits take precedence over the other
            // branches.
            if (MigrationPlatformImport == MigrationPlatformImport.Statistics)
            {
                // Example: Statistics with groupMigration false returns 52428800; with true it
                // returns 16777216.
                if (groupMigration == false)
                {
                    i = 52428800;
                }
                else
                {
                    i = 16777216;
                }
            }

            else if (IsExchangeWsImport() == false)
            {
                // Any import platform that is neither Statistics nor Exchange WS returns bjk
                // unchanged.
                i = bjk;
            }

            else
            {
                i = ExchangeWsMaxMessageSize;
            }

            return i;
        }


        /// <summary>
        /// Returns true for every Exchange WS import. Otherwise the answer is
        /// MigrateGoogleApointmentAttachments when the item is an appointment, and false when it is
        /// not.
        /// </summary>
        public bool MigrateAppointmentAttachments(bool isItemAppointment)
        {
            var attachments = IsExchangeWsImport();

            // Example: a non-Exchange WS import with isItemAppointment true and the Google flag
            // set returns true; the same import with isItemAppointment false returns false
            // whatever the flag.
            if (attachments == false && isItemAppointment)
            {
                attachments = MigrateGoogleApointmentAttachments;
            }

            return attachments;
        }

        /// <summary>
        /// Tests the import side (MigrationPlatformImport), while IsExchangeWsExport below tests
        /// the export side (MigrationPlatform); the two can differ for the same configuration.
        /// </summary>
        public bool IsExchangeWsImport()
        {
            return PlatformVersionHelper.IsExchangeWSImportPlatform(MigrationPlatformImport);
        }

        public bool IsExchangeWsExport()
        {
            return PlatformVersionHelper.IsExchangeWSExportPlatform(MigrationPlatform);
        }

        /// <summary>
        /// The instance overload passes MigrationPlatform to the static overload, so both answer by
        /// the same four-value test.
        /// </summary>
        public bool IsSharePointOnPremise()
        {
            return IsSharePointOnPremise(MigrationPlatform);
        }

        /// <summary>
        /// True only for SharePoint2007, SharePoint2010, SharePoint2013 and SharePoint2016; every
        /// other MigrationPlatformExport value returns false. Being static, it can test a platform
        /// without a Configuration instance.
        /// </summary>
        public static bool IsSharePointOnPremise(MigrationPlatformExport platform)
        {
            return platform.Equals(MigrationPlatformExport.SharePoint2007) ||
                 platform.Equals(MigrationPlatformExport.SharePoint2010) ||
                 platform.Equals(MigrationPlatformExport.SharePoint2013) ||
                 platform.Equals(MigrationPlatformExport.SharePoint2016);
        }

    }
}
