/*
 * Target platforms a migration can import into, numbered explicitly 0 to 9, each with a
 * Description display name. These numbers are independent of MigrationPlatformExport. For example,
 * Exchange2007 is 2 here but 10 there, so casting between the two enums does not keep the
 * platform.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum MigrationPlatformImport
    {
        [Description("G Suite")]
        GoogleApps = 0,
        [Description("Google Vault")]
        GoogleVault = 1,
        [Description("Microsoft Exchange 2007 SP1+/BPOS")]
        Exchange2007 = 2,
        [Description("Microsoft Exchange 2010 SP2+")]
        Exchange2010 = 3,
        [Description("Microsoft Exchange 2013")]
        Exchange2013 = 4,
        [Description("Microsoft Exchange 2016")]
        Exchange2016 = 5,
        [Description("Microsoft Exchange 2019 or Higher")]
        Exchange2019 = 6,
        [Description("Microsoft Exchange/Office 365 Online Archive")]
        ExchangeOnlineArchive = 7,
        [Description("Microsoft Office 365")]
        Office365 = 8,
        [Description("Dropbox")]
        Dropbox = 9,
    }
}
