/*
 * Lists source platforms for export, each with an explicit number from 1 to 82 with no gaps, so
 * moving a line never changes a value. Most members up to 40 carry display text in Description
 * attributes, and members from 41 on carry none. Browsable(false) hides a member from
 * property-grid style UIs that honour that attribute. Obsolete makes the compiler warn wherever
 * the member is used, while its number stays taken.
 */
using System;
using System.ComponentModel;

namespace mireza.Migration.Core
{
    /// <summary>
    /// DefaultValue(1) names GoogleAppsMigration as the default for tools that read the attribute.
    /// It does not change the runtime default of a field of this type, which is 0 and matches no
    /// member.
    /// </summary>
    [DefaultValue(1)]
    public enum MigrationPlatformExport
    {
        [Description("Google Workspace")] GoogleAppsMigration = 1,

        [Description("Lotus Notes 6.0.2+")] LotusNotes = 2,

        [Description("Novell GroupWise 6.5.6")] GroupWise65 = 3,
        [Description("Novell GroupWise 7.0.3+")] GroupWise70 = 4,
        [Description("Novell GroupWise 8 to 2012")] GroupWise80 = 5,
        [Description("Novell GroupWise 2014+")] GroupWise2014 = 6,

        [Description("PST Archive")] Pst = 7,
        /// <summary>
        /// These members are hidden but not obsolete, so code can still use them without warnings,
        /// as it can the hidden members at 35, 38 and 40.
        /// </summary>
        [Browsable(false)] [Description("Microsoft Exchange 2000/2003 Pre SP1")] Exchange2000 = 8,
        [Browsable(false)] [Description("Microsoft Exchange 2003 SP1+")] Exchange2003 = 9,

        [Description("Microsoft Exchange 2007 SP1+/BPOS")] Exchange2007 = 10,

        [Description("Microsoft Exchange 2010 SP2+")] Exchange2010 = 11,
        [Description("Microsoft Exchange 2013")] Exchange2013 = 12,
        [Description("Microsoft Exchange 2016")] Exchange2016 = 13,
        [Description("Microsoft Exchange 2019 or Higher")] Exchange2019 = 14,

        [Description("Microsoft Exchange/Office 365 Online Archive")]
        ExchangeOnlineArchive = 15,
        [Description("Microsoft Office 365/One Drive")] Office365 = 16,

        [Description("Scalix 11.0+")] Scalix = 17,
        [Description("Generic IMAP")] Imap = 18,
        [Description("Zimbra")] Zimbra = 19,
        [Description("File System")] FileSystem = 20,
        [Description("Box")] Box = 21,
        [Description("Dropbox")] Dropbox = 22,
        [Description("Mail Archive")] MailArchive = 23,

        /// <summary>
        /// Obsolete members still hold 24, 25, 28, 30 and 31; giving one of those numbers to a new
        /// member would make it equal to an obsolete one.
        /// </summary>
        [Browsable(false)] [Obsolete] SharePoint2007 = 24,

        [Browsable(false)] [Obsolete] SharePoint2010 = 25,
        [Description("SharePoint 2013")] SharePoint2013 = 26,
        [Description("SharePoint 2016")] SharePoint2016 = 27,

        [Browsable(false)] [Obsolete] ConsumerGmail = 28,

        [Description("Hosted Exchange")] HostedExchange = 29,

        [Browsable(false)] [Obsolete] ConsumerOutlook = 30,

        [Browsable(false)] [Obsolete] ConsumerYahoo = 31,

        [Description("Google Vault")] GoogleVault = 32,
        [Description("Azure Storage")] AzureStorage = 33,
        [Description("Google Cloud Storage")] GoogleCloudStorage = 34,
        [Browsable(false)] [Description("Oracle Communications")] OracleCommunications = 35,
        [Description("Novell GroupWise System Address Book Sync")] GroupWiseSystemAddressBook = 36,
        [Description("Google Takeout")] GoogleTakeout = 37,
        [Browsable(false)] [Description("Backup GCS")] BackupGoogleCloudStorage = 38,
        [Description("Amazon S3")] AmazonStorage = 39,
        [Browsable(false)] [Description("Backup Amazon Storage")] BackupAmazonStorage = 40,
        Exchange = 41,
        SharePoint = 42,
        /// <summary>
        /// None is 43, not 0, so a zero value of this type is not None; test against None directly
        /// rather than against default.
        /// </summary>
        None = 43,
        DummyPlatform = 44,
        Cloud = 45,
        Cloudfinity2GSuite = 46,
        EmailVault = 47,
        EwsDump = 48,
        ExchangeFilesystemLegacy = 49,
        ExchangeRecoverableItems = 50,
        ExchangeZeroMigration = 51,
        GSuiteUsersWithGoogleVault = 52,
        GenericApi = 53,
        GoogleAppsPowerShell = 54,
        GoogleDirectory = 55,
        GoogleDirectoryStorageTransfer = 56,
        GoogleDrive = 57,
        GoogleFileExport = 58,
        GooglePlatform = 59,
        GooglePlatformFull = 60,
        GoogleCloudStorageFull = 61,
        GoogleCloudStorageOfflineCsv = 62,
        GoogleCloudStorageFileExport = 63,
        AzureCloudStorageFileExport = 64,
        GoogleCalenderyToGoogleCloudStorage = 65,
        GoogleContactsToGoogleCloudStorageExport = 66,
        MailBoxToGoogleCloudStorageExport = 67,
        GroupWise = 68,
        Gsa = 69,
        JiveForums = 70,
        MigrationTool = 71,
        O365OneDriveMulti = 72,
        OnPremisesSPVersionWithUserProfileYaml = 73,
        SharePointSite = 74,
        SharePointGroupSite = 75,
        SharePointGroupSharedWithMeFile = 76,
        SharePointOneDriveSite = 77,
        SharePointTeamsChannel = 78,
        DOCLIB_OD = 79,
        Sharepoint2GSuite = 80,
        Slack = 81,
        iManage = 82
    }
}
