/*
 * Source platforms a migration can export from. Each member has a Description display name that
 * System.ComponentModel can read. Numbers run explicitly and without gaps from 0 to 32, so
 * reordering members leaves the values unchanged. Names shared with MigrationPlatformImport have
 * different numbers. For example, GoogleVault is 32 here but 1 there, and Office365 is 16 here but
 * 8 there, so a numeric cast between the two enums gives the wrong platform.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum MigrationPlatformExport
    {
        [Description("G Suite")]
        GoogleAppsMigration = 0,
        [Description("Lotus Notes 6.0.2+")]
        LotusNotes = 1,
        [Description("Novell GroupWise 6.5.6")]
        GroupWise65 = 2,
        [Description("Novell GroupWise 7.0.3+")]
        GroupWise70 = 3,
        [Description("Novell GroupWise 8 to 2012")]
        GroupWise80 = 4,
        [Description("Novell GroupWise 2014")]
        GroupWise2014 = 5,
        [Description("Novell GroupWise System Address Book Sync")]
        GroupWiseSystemAddressBook = 6,
        [Description("PST Archive")]
        Pst = 7,
        /// <summary>
        /// Browsable(false) marks both Exchange 2000 and Exchange 2003 as not browsable. Property
        /// grids and other UI that honour that attribute hide them, while their numbers 8 and 9
        /// stay taken.
        /// </summary>
        [Browsable(false), Description("Microsoft Exchange 2000/2003 Pre SP1")]
        Exchange2000 = 8,
        [Browsable(false), Description("Microsoft Exchange 2003 SP1+")]
        Exchange2003 = 9,
        [Description("Microsoft Exchange 2007 SP1+/BPOS")]
        Exchange2007 = 10,
        [Description("Microsoft Exchange 2010 SP2+")]
        Exchange2010 = 11,
        [Description("Microsoft Exchange 2013")]
        Exchange2013 = 12,
        [Description("Microsoft Exchange 2016")]
        Exchange2016 = 13,
        [Description("Microsoft Exchange 2019 or Higher")]
        Exchange2019 = 14,
        [Description("Microsoft Exchange/Office 365 Online Archive")]
        ExchangeOnlineArchive = 15,
        [Description("Microsoft Office 365/One Drive")]
        Office365 = 16,
        [Description("Scalix 11.0+")]
        Scalix = 17,
        [Description("Generic IMAP")]
        Imap = 18,
        [Description("Zimbra")]
        Zimbra = 19,
        [Description("File System")]
        FileSystem = 20,
        [Description("Box")]
        Box = 21,
        [Description("Dropbox")]
        Dropbox = 22,
        [Description("Mail Archive")]
        MailArchive = 23,
        [Description("Office SharePoint Server 2007")]
        SharePoint2007 = 24,
        [Description("SharePoint 2010")]
        SharePoint2010 = 25,
        [Description("SharePoint 2013")]
        SharePoint2013 = 26,
        [Description("SharePoint 2016")]
        SharePoint2016 = 27,
        [Description("Personal Gmail")]
        ConsumerGmail = 28,
        [Description("Hosted Exchange")]
        HostedExchange = 29,
        [Description("Personal Outlook")]
        ConsumerOutlook = 30,
        [Description("Personal Yahoo")]
        ConsumerYahoo = 31,
        [Description("Google Vault")]
        GoogleVault = 32,
    }
}
