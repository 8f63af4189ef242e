/*
 * Holds the fixed names that tie the migration platforms together: display names shown for each
 * platform, short source and destination type keys, and three lookup tables between them.
 * ExportPlatformMap turns an export platform enum into a source type key, ImportPlatformMap turns
 * an import platform enum into a destination type key, and ServerPlatformMap turns either kind of
 * key into a display name. All three dictionaries are built once, when the class is first used.
 * They use the default case-sensitive string and enum comparers, so a key must match exactly. A
 * missing key makes the indexer throw KeyNotFoundException.
 */
using System.Collections.Generic;


namespace mireza.Migration.Core.LicenseV2
{
    public class PlatformDataConstants
    {

        /// <summary>
        /// Display names, the values of ServerPlatformMap. Several platforms that ExportPlatformMap
        /// keeps apart share one name here, such as every hosted Exchange version and Office 365.
        /// </summary>
        public const string PlatformGroupwise = "Novell GroupWise";
        public const string PlatformExchange = "Microsoft Exchange 2000/2003";
        public const string PlatformExchangeWs = "Office 365 and Microsoft Exchange 2007 and higher";
        public const string PlatformGoogleApps = "Google Workspace/Drive";
        public const string PlatformNotes = "Lotus Notes";
        public const string PlatformScalix = "Scalix";
        public const string PlatformGoogleVault = "Google Vault";
        public const string PlatformImap = "IMAP";
        public const string PlatformZimbra = "Zimbra";
        public const string PlatformFileSystem = "File System";
        public const string PlatformExchangeOnlineArchive = "Microsoft Exchange/Office 365 Online Archive";
        public const string PlatformPst = "PST Archive";
        public const string PlatformMbox = "Mbox Archive";
        public const string PlatformBox = "Box";
        public const string PlatformDropBox = "DropBox";
        public const string PlatformSharePoint = "SharePoint 2007/2010/2013/2016";
        public const string PlatformAzureStorage = "Azure Storage";
        public const string PlatformAmazonStorage = "Amazon S3";
        public const string PlatformGoogleCloudStorage = "Google Cloud Storage";
        public const string PlatformGoogleTakeout = "Google Takeout";
        public const string PlatformOracleCommunications = "Oracle Communications";
        /// <summary>
        /// This key is not used in any of the three maps, so looking it up in them finds nothing.
        /// </summary>
        public const string ExtraPlatformTeamDrives = "TeamDrive";

        /// <summary>
        /// The licence server's mark (DetailSource/DetailDestination) of a platform licensed for the
        /// migration service, and the suffix shown after that platform's name; hidden strings, the
        /// same ones the console's licence form (021 LicenseForm.PopulateLicenseDetails) compares and adds.
        /// </summary>
        public static string MigrationServiceDetail => StringDecoder.alt(-1609000575);
        /// <summary>
        /// Read on every access through the decoder, like the detail mark above, rather than stored
        /// in a constant.
        /// </summary>
        public static string MigrationServiceAddition => StringDecoder.alt(-1609000591);

        /// <summary>
        /// Destination keys, the values of ImportPlatformMap. Most are spelled the same as a source
        /// key: "GoogleApps", "GoogleVault", "ExchangeOnlineArchive", "DropBox" and the three
        /// storage keys. Because of that, ServerPlatformMap resolves them through the source
        /// entries.
        /// </summary>
        public const string DestinationTypeOffice365 = "Office365";
        public const string DestinationTypeGoogleApps = "GoogleApps";
        public const string DestinationTypeGoogleVault = "GoogleVault";
        public const string DestinationTypeExchangeOnlineArchive = "ExchangeOnlineArchive";
        public const string DestinationTypeDropbox = "DropBox";
        public const string DestinationTypeAzureStorage = "AzureStorage";
        public const string DestinationTypeAmazonStorage = "AmazonStorage";
        public const string DestinationTypeGoogleCloudStorage = "GoogleCloudStorage";

        /// <summary>
        /// Source keys, the values of ExportPlatformMap and most of the keys of ServerPlatformMap.
        /// SourceTypeExchange is a key there but never a value of ExportPlatformMap.
        /// </summary>
        public const string SourceTypeGroupwise = "GroupWise";
        public const string SourceTypeNotes = "Notes";
        public const string SourceTypeScalix = "Scalix";
        public const string SourceTypeExchange = "Exchange";
        public const string SourceTypeExchangeWs = "ExchangeWs";
        public const string SourceTypeGoogle = "GoogleApps";
        public const string SourceTypeImap = "IMAP";
        public const string SourceTypeOracleCommunications = "OracleCommunications";
        public const string SourceTypeZimbra = "Zimbra";
        public const string SourceTypeFileSystem = "FileSystem";
        public const string SourceTypePst = "Pst";
        public const string SourceTypeExchangeOnlineArchive = "ExchangeOnlineArchive";
        public const string SourceTypeBox = "Box";
        public const string SourceTypeDropbox = "DropBox";
        public const string SourceTypeMailArchive = "MailArchive";
        public const string SourceTypeSharePoint = "SharePoint";
        public const string SourceTypeAzureStorage = "AzureStorage";
        public const string SourceTypeAmazonStorage = "AmazonStorage";
        public const string SourceTypeGoogleCloudStorage = "GoogleCloudStorage";
        public const string SourceTypeGoogleVault = "GoogleVault";
        public const string SourceTypeGoogleTakeout = "GoogleTakeout";

        /// <summary>
        /// Keyed by source type, plus the one destination key "Office365", which is spelled unlike
        /// any source key. That key maps to the same display name as ExchangeWs. Every value that
        /// ExportPlatformMap or ImportPlatformMap produces is a key here, so the two steps can be
        /// chained. For example, Exchange2013 becomes "ExchangeWs" and then "Office 365 and
        /// Microsoft Exchange 2007 and higher". An initializer holding two equal keys would throw
        /// while the type initializes.
        /// </summary>
        public static readonly Dictionary<string, string> ServerPlatformMap = new Dictionary<string, string>
        {
            {SourceTypeBox, PlatformBox},
            {SourceTypeDropbox, PlatformDropBox},
            {SourceTypeExchange, PlatformExchange},
            {SourceTypeExchangeOnlineArchive, PlatformExchangeOnlineArchive },
            {SourceTypeExchangeWs, PlatformExchangeWs},
            {SourceTypeFileSystem, PlatformFileSystem},
            {SourceTypeGoogle, PlatformGoogleApps},
            {SourceTypeGroupwise, PlatformGroupwise},
            {SourceTypeImap, PlatformImap},
            {SourceTypeMailArchive, PlatformMbox},
            {SourceTypeNotes, PlatformNotes},
            {SourceTypePst, PlatformPst},
            {SourceTypeScalix, PlatformScalix},
            {SourceTypeZimbra, PlatformZimbra},
            {SourceTypeAzureStorage, PlatformAzureStorage},
            {SourceTypeAmazonStorage, PlatformAmazonStorage},
            {SourceTypeGoogleCloudStorage, PlatformGoogleCloudStorage },
            {SourceTypeSharePoint, PlatformSharePoint},
            {SourceTypeGoogleTakeout, PlatformGoogleTakeout},
            {SourceTypeOracleCommunications, PlatformOracleCommunications},
            {DestinationTypeOffice365, PlatformExchangeWs},
            {SourceTypeGoogleVault, PlatformGoogleVault},
        };

        /// <summary>
        /// Many to one: Exchange 2007–2019, HostedExchange and Office365 all give "ExchangeWs". The
        /// three consumer mail services give "IMAP", the GroupWise versions and address book give
        /// "GroupWise", and the backup storage entries share their plain storage key.
        /// </summary>
        public static readonly Dictionary<MigrationPlatformExport, string> ExportPlatformMap = new Dictionary<MigrationPlatformExport, string>
        {
            {MigrationPlatformExport.Box, SourceTypeBox},
            {MigrationPlatformExport.Dropbox, SourceTypeDropbox},
            {MigrationPlatformExport.Exchange2007, SourceTypeExchangeWs},
            {MigrationPlatformExport.Exchange2010, SourceTypeExchangeWs},
            {MigrationPlatformExport.Exchange2013, SourceTypeExchangeWs},
            {MigrationPlatformExport.Exchange2016, SourceTypeExchangeWs},
            {MigrationPlatformExport.Exchange2019, SourceTypeExchangeWs},
            {MigrationPlatformExport.HostedExchange, SourceTypeExchangeWs},
            {MigrationPlatformExport.ExchangeOnlineArchive, SourceTypeExchangeOnlineArchive},
            {MigrationPlatformExport.FileSystem, SourceTypeFileSystem},
            {MigrationPlatformExport.GoogleAppsMigration, SourceTypeGoogle},
            {MigrationPlatformExport.GroupWiseSystemAddressBook, SourceTypeGroupwise},
            {MigrationPlatformExport.ConsumerGmail, SourceTypeImap},
            {MigrationPlatformExport.ConsumerOutlook, SourceTypeImap},
            {MigrationPlatformExport.ConsumerYahoo, SourceTypeImap},
            {MigrationPlatformExport.GoogleVault, SourceTypeGoogleVault},
            {MigrationPlatformExport.GroupWise65, SourceTypeGroupwise},
            {MigrationPlatformExport.GroupWise70, SourceTypeGroupwise},
            {MigrationPlatformExport.GroupWise80, SourceTypeGroupwise},
            {MigrationPlatformExport.GroupWise2014, SourceTypeGroupwise},
            {MigrationPlatformExport.Imap, SourceTypeImap},
            {MigrationPlatformExport.OracleCommunications, SourceTypeOracleCommunications},
            {MigrationPlatformExport.LotusNotes, SourceTypeNotes},
            {MigrationPlatformExport.MailArchive, SourceTypeMailArchive},
            {MigrationPlatformExport.Office365, SourceTypeExchangeWs},
            {MigrationPlatformExport.Pst, SourceTypePst},
            {MigrationPlatformExport.Scalix, SourceTypeScalix},
            {MigrationPlatformExport.Zimbra, SourceTypeZimbra},
            {MigrationPlatformExport.SharePoint2007, SourceTypeSharePoint},
            {MigrationPlatformExport.SharePoint2010, SourceTypeSharePoint},
            {MigrationPlatformExport.SharePoint2013, SourceTypeSharePoint},
            {MigrationPlatformExport.SharePoint2016, SourceTypeSharePoint},
            {MigrationPlatformExport.AzureStorage, SourceTypeAzureStorage},
            {MigrationPlatformExport.AmazonStorage, SourceTypeAmazonStorage},
            {MigrationPlatformExport.BackupAmazonStorage, SourceTypeAmazonStorage},
            {MigrationPlatformExport.GoogleCloudStorage, SourceTypeGoogleCloudStorage},
            {MigrationPlatformExport.BackupGoogleCloudStorage, SourceTypeGoogleCloudStorage },
            {MigrationPlatformExport.GoogleTakeout, SourceTypeGoogleTakeout},
        };

        /// <summary>
        /// Unlike the two maps above, this field is not readonly, so code may put a different
        /// dictionary in its place. Each Exchange version and Office365 give "Office365". The other
        /// destination keys resolve in ServerPlatformMap through the matching source spellings, for
        /// example GoogleApps to "Google Workspace/Drive".
        /// </summary>
        public static Dictionary<MigrationPlatformImport, string> ImportPlatformMap = new Dictionary<MigrationPlatformImport, string>
        {
            {MigrationPlatformImport.Exchange2007, DestinationTypeOffice365},
            {MigrationPlatformImport.Exchange2010, DestinationTypeOffice365},
            {MigrationPlatformImport.Exchange2013, DestinationTypeOffice365},
            {MigrationPlatformImport.Exchange2016, DestinationTypeOffice365},
            {MigrationPlatformImport.Exchange2019, DestinationTypeOffice365},
            {MigrationPlatformImport.Office365, DestinationTypeOffice365},
            {MigrationPlatformImport.ExchangeOnlineArchive, DestinationTypeExchangeOnlineArchive},
            {MigrationPlatformImport.AzureStorage, DestinationTypeAzureStorage},
            {MigrationPlatformImport.AmazonStorage, DestinationTypeAmazonStorage},
            {MigrationPlatformImport.GoogleCloudStorage, DestinationTypeGoogleCloudStorage},
            {MigrationPlatformImport.GoogleApps, DestinationTypeGoogleApps},
            {MigrationPlatformImport.GoogleVault, DestinationTypeGoogleVault},
        };
    }
}
