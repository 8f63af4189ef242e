/*
 * Plain data holders for a domain's license usage and its per-platform entries, plus constants and
 * maps that translate platform identifiers. ExportPlatformMap turns an export enum into a
 * source-type key, ServerPlatformMap turns that key into a display name, and ImportPlatformMap
 * turns an import enum into a destination-type key. For example, Exchange2013 maps to
 * "ExchangeWs", which maps to "Office 365 and Microsoft Exchange 2007 and higher".
 */
namespace mireza.Migration.Core.LicenseV2
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// UsedCount and MaxCount start at 0, and Platforms stays null until it is set.
    /// </summary>
    public class DomainLicenseData
    {
        private string domain;
        private int usedCount = 0;
        private int maxCount = 0;
        private List<PlatformData> platforms = null;

        public string Domain {
            get
            {
                return this.domain;
            }

            set
            {
                this.domain = value;
            }
        }

        public int UsedCount {
            get
            {
                return this.usedCount;
            }

            set
            {
                this.usedCount = value;
            }
        }

        public int MaxCount {
            get
            {
                return this.maxCount;
            }

            set
            {
                this.maxCount = value;
            }
        }

        public List<PlatformData> Platforms
        {
            get
            {
                return this.platforms;
            }

            set
            {
                this.platforms = value;
            }
        }
    }

    public class PlatformData
    {
        private string source;
        private string destination;
        private string detailSource;
        private string detailDestination;
        /// <summary>
        /// Holds DateTime ticks, counted in 100-nanosecond units from 0001-01-01.
        /// </summary>
        private long expiryTicks;
        private LicenseType licenseType;

        public string Source {
            get
            {
                return this.source;
            }

            set
            {
                this.source = value;
            }
        }

        public string Destination {
            get
            {
                return this.destination;
            }

            set
            {
                this.destination = value;
            }
        }

        public string DetailSource {
            get
            {
                return this.detailSource;
            }

            set
            {
                this.detailSource = value;
            }
        }

        public string DetailDestination {
            get
            {
                return this.detailDestination;
            }

            set
            {
                this.detailDestination = value;
            }
        }

        public long ExpiryTicks {
            get
            {
                return this.expiryTicks;
            }

            set
            {
                this.expiryTicks = value;
            }
        }

        public LicenseType LicenseType {
            get
            {
                return this.licenseType;
            }

            set
            {
                this.licenseType = value;
            }
        }

        /// <summary>
        /// Converts the ticks through the DateTime constructor, so 0 gives "0001-01-01", while a
        /// negative value or one beyond DateTime.MaxValue throws ArgumentOutOfRangeException.
        /// </summary>
        public string Expiry
        {
            get
            {
                return new DateTime(ExpiryTicks).ToString("yyyy-MM-dd");
            }
        }
    }

    /// <summary>
    /// The constants fall into three groups: display names, destination-type keys and source-type
    /// keys. Several destination and source keys share the same string ("GoogleApps", "DropBox",
    /// "GoogleVault", "ExchangeOnlineArchive"), so a destination key also finds its entry in
    /// ServerPlatformMap.
    /// </summary>
    public class PlatformDataConstants
    {
        public const string PlatformGroupwise = "Novell GroupWise";
        public const string PlatformExchange = "Microsoft Exchange 2000/2003";
        public const string PlatformExchangeWs = "Office 365 and Microsoft Exchange 2007 and higher";
        public const string PlatformGoogleApps = "G Suite/Drive";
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
        /// <summary>
        /// ExportPlatformMap sends the three consumer exports to the IMAP key, so through
        /// ServerPlatformMap they show as "IMAP" rather than these names.
        /// </summary>
        public const string PlatformConsumerGmail = "Personal Gmail";
        public const string PlatformConsumerOutlook = "Personal Outlook";
        public const string PlatformConsumerYahoo = "Personal Yahoo";
        public const string ExtraPlatformTeamDrives = "TeamDrive";

        public const string DestinationTypeOffice365 = "Office365";
        public const string DestinationTypeGoogleApps = "GoogleApps";
        public const string DestinationTypeGoogleVault = "GoogleVault";
        public const string DestinationTypeExchangeOnlineArchive = "ExchangeOnlineArchive";
        public const string DestinationTypeDropbox = "DropBox";

        public const string SourceTypeGroupwise = "GroupWise";
        public const string SourceTypeNotes = "Notes";
        public const string SourceTypeScalix = "Scalix";
        public const string SourceTypeExchange = "Exchange";
        public const string SourceTypeExchangeWs = "ExchangeWs";
        public const string SourceTypeGoogle = "GoogleApps";
        public const string SourceTypeImap = "IMAP";
        public const string SourceTypeZimbra = "Zimbra";
        public const string SourceTypeFileSystem = "FileSystem";
        public const string SourceTypePst = "Pst";
        public const string SourceTypeExchangeOnlineArchive = "ExchangeOnlineArchive";
        public const string SourceTypeBox = "Box";
        public const string SourceTypeDropbox = "DropBox";
        public const string SourceTypeMailArchive = "MailArchive";
        public const string SourceTypeSharePoint = "SharePoint";
        public const string SourceTypeGoogleVault = "GoogleVault";

        /// <summary>
        /// Keys are compared case-sensitively, and the indexer throws KeyNotFoundException for a
        /// missing key. A duplicate key added to this initializer would throw during type
        /// initialization, and the whole class would become unusable. "Office365" is included so
        /// that a destination key resolves to the Exchange web-service display name.
        /// </summary>
        public static readonly Dictionary<string, string> ServerPlatformMap = new Dictionary<string, string>() {
            {SourceTypeBox, PlatformBox},
            {SourceTypeDropbox, PlatformDropBox},
            {SourceTypeExchange, PlatformExchange},
            {SourceTypeExchangeOnlineArchive, PlatformExchangeOnlineArchive},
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
            {SourceTypeSharePoint, PlatformSharePoint},
            {DestinationTypeOffice365, PlatformExchangeWs},
            {SourceTypeGoogleVault, PlatformGoogleVault}
        };

        /// <summary>
        /// All Exchange versions, HostedExchange and Office365 collapse to "ExchangeWs". Every
        /// GroupWise version and the system address book go to "GroupWise", and every SharePoint
        /// version goes to "SharePoint". An enum value missing here throws on indexer lookup.
        /// </summary>
        public static readonly Dictionary<MigrationPlatformExport, string> ExportPlatformMap = new Dictionary<MigrationPlatformExport, string>() {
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
            {MigrationPlatformExport.GoogleVault, SourceTypeGoogleVault},
            {MigrationPlatformExport.ConsumerGmail, SourceTypeImap},
            {MigrationPlatformExport.ConsumerOutlook, SourceTypeImap},
            {MigrationPlatformExport.ConsumerYahoo, SourceTypeImap},
            {MigrationPlatformExport.GroupWise65, SourceTypeGroupwise},
            {MigrationPlatformExport.GroupWise70, SourceTypeGroupwise},
            {MigrationPlatformExport.GroupWise80, SourceTypeGroupwise},
            {MigrationPlatformExport.GroupWise2014, SourceTypeGroupwise},
            {MigrationPlatformExport.Imap, SourceTypeImap},
            {MigrationPlatformExport.LotusNotes, SourceTypeNotes},
            {MigrationPlatformExport.MailArchive, SourceTypeMailArchive},
            {MigrationPlatformExport.Office365, SourceTypeExchangeWs},
            {MigrationPlatformExport.Pst, SourceTypePst},
            {MigrationPlatformExport.Scalix, SourceTypeScalix},
            {MigrationPlatformExport.Zimbra, SourceTypeZimbra},
            {MigrationPlatformExport.SharePoint2007, SourceTypeSharePoint},
            {MigrationPlatformExport.SharePoint2010, SourceTypeSharePoint},
            {MigrationPlatformExport.SharePoint2013, SourceTypeSharePoint},
            {MigrationPlatformExport.SharePoint2016, SourceTypeSharePoint}
        };

        /// <summary>
        /// Looking up "Office365" in ServerPlatformMap gives the Exchange web-service display name.
        /// Unlike the other two maps, this field is not readonly.
        /// </summary>
        public static Dictionary<MigrationPlatformImport, string> ImportPlatformMap = new Dictionary<MigrationPlatformImport, string>() {
            {MigrationPlatformImport.Exchange2007, DestinationTypeOffice365},  //map back to o365 all platforms are supported in o365 or exchangeonline
            {MigrationPlatformImport.Exchange2010, DestinationTypeOffice365},  //map back to o365 all platforms are supported in o365 or exchangeonline
            {MigrationPlatformImport.Exchange2013, DestinationTypeOffice365},  //map back to o365 all platforms are supported in o365 or exchangeonline
            {MigrationPlatformImport.Exchange2016, DestinationTypeOffice365},  //map back to o365 all platforms are supported in o365 or exchangeonline
            {MigrationPlatformImport.Exchange2019, DestinationTypeOffice365},  //map back to o365 all platforms are supported in o365 or exchangeonline
            {MigrationPlatformImport.Office365, DestinationTypeOffice365},
            {MigrationPlatformImport.ExchangeOnlineArchive, DestinationTypeExchangeOnlineArchive},
            {MigrationPlatformImport.Dropbox, DestinationTypeDropbox},
            {MigrationPlatformImport.GoogleApps, DestinationTypeGoogleApps},
            {MigrationPlatformImport.GoogleVault, DestinationTypeGoogleVault}
        };
    }
}
