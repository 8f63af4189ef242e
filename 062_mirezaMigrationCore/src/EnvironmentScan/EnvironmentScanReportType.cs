using System.ComponentModel;

namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// Defines the environments in which a scan can be run.
    /// </summary>
    public enum EnvironmentScanReportType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        [Description("Undefined")]
        Undefined = 0,

        /// <summary>
        /// Google Workspace
        /// </summary>
        [Description("Google Workspace")]
        GoogleApps = 1,

        /// <summary>
        /// The file system
        /// </summary>
        [Description("File System")]
        FileSystem = 2,

        /// <summary>
        /// The box
        /// </summary>
        [Description("Box")]
        Box = 3,

        /// <summary>
        /// The dropbox
        /// </summary>
        [Description("Dropbox")]
        Dropbox = 4,

        /// <summary>
        /// The share point
        /// </summary>
        [Description("SharePoint")]
        SharePoint = 5,

        /// <summary>
        /// The office365
        /// </summary>
        [Description("Office 365")]
        Office365 = 6,

        /// <summary>
        /// The exchange mailbox
        /// </summary>
        [Description("Microsoft Exchange")]
        Exchange = 7,

        /// <summary>
        /// The i mapasync
        /// </summary>
        [Description("IMAP")]
        Imap = 8,

        /// <summary>
        /// The consumer Gmail
        /// </summary>
        [Description("Consumer GMail")]
        ConsumerGmail = 9,

        /// <summary>
        /// The zimbra
        /// </summary>
        [Description("Zimbra")]
        Zimbra = 10,

        /// <summary>
        /// The IBM Notes
        /// </summary>
        [Description("IBM/Lotus Notes")]
        Notes = 11,

        /// <summary>
        /// The pst
        /// </summary>
        [Description("PST Archive")]
        Pst = 12,

        /// <summary>
        /// The consumer outlook
        /// </summary>
        [Description("Consumer Outlook")]
        ConsumerOutlook = 13,

        /// <summary>
        /// The consumer yahoo
        /// </summary>
        [Description("Consumer Yahoo!")]
        ConsumerYahoo = 14,

        /// <summary>
        /// The hosted exchange mailbox
        /// </summary>
        [Description("Hosted Exchange")]
        HostedExchange = 15,

        /// <summary>
        /// The group wise
        /// </summary>
        [Description("Groupwise")]
        GroupWise = 16,
        BoxFolders,
        BoxFoldersSharedLink,
        BoxReport,
        DYNAMODB,
        DataTransferAndRemove,
        DataTransferAndShare,
        DeprecatedSharepoint2010,
        Document,
        DropBoxReport,
        Email,
        ExchangeEnvironmentScan,
        ExchangeOnlineFileServer,
        ExchangeScan,
        File,
        FilePermissions,
        FileServer,
        FileServerAll,
        FileServerPermissions,
        FileSystemReport,
        FileSystemScan,
        GDrive,
        GROUP_WISE,
        G_SUITE,
        Generic,
        Google,
        GoogleDrive,
        GoogleDriveFilesReport,
        GoogleDriveReport,
        GroupWiseScan,
        ImapScan,
        Mail,
        NOTES,
        NOVELL_GROUP_WISE,
        NewDropbox,
        NewSharepoint,
        NotesScan,
        ON_PREMISES_EXCHANGE_2003,
        ORACLE,
        O_365_ADMIN,
        Office_365,
        OneDrive,
        Onedrive,
        PstScan,
        PublicFolder,
        ShareDriveReport,
        SharePointReport,
        TRUSTWAVE_EMAIL,
        TopMemoryConsumingFiles,
        ZIMBRA,
        ZimbraEmail
    }
}
