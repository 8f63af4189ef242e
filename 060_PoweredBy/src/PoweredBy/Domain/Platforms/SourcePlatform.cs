/*
 * Lists the migration source platforms, each tagged with a Description text and a
 * PlatformAttribute holding a name and a short key, so code can get both from a value without a
 * separate table. Every value is set explicitly, so reordering members leaves the numbers
 * unchanged; 16, 18, 19 and 26 to 98 are unused.
 */
using System.ComponentModel;
using PoweredBy.Domain.Extensions;

namespace PoweredBy.Domain.Platforms
{
    public enum SourcePlatform
    {
        /// <summary>
        /// GroupWise and Lotus are marked Obsolete, so any reference to them compiles with a
        /// warning, yet values 0 and 1 stay defined; 0 is also what default(SourcePlatform) yields,
        /// so an uninitialised field reads as GroupWise.
        /// </summary>
        [Obsolete]
        [Description("GroupWise")]
        [PlatformAttribute("GroupWise", "groupwise")]
        GroupWise = 0,

        [Obsolete]
        [Description("Lotus Notes/Domino")]
        [PlatformAttribute("Lotus", "notes")]
        Lotus = 1,

        [Description("Microsoft Exchange")]
        [PlatformAttribute("Exchange", "exchange")]
        Exchange = 2,

        /// <summary>
        /// ExchangeNew carries the same PlatformAttribute arguments as Exchange, so anything keyed
        /// on that name or key cannot tell the two apart; only the Description text and the value
        /// (3 versus 2) differ.
        /// </summary>
        [Description("MicrosoftExchange")]
        [PlatformAttribute("Exchange", "exchange")]
        ExchangeNew = 3,

        [Description("Scalix")]
        [PlatformAttribute("Scalix", "scalix")]
        Scalix = 4,

        [Description("Office 365")]
        [PlatformAttribute("Office 365", "office365")]
        Office = 5,

        [Description("Google Workspace")]
        [PlatformAttribute("Google Workspace", "gmail")]
        GoogleApps = 6,

        [Description("Zimbra")]
        [PlatformAttribute("Zimbra", "zimbra")]
        Zimbra = 7,

        [Description("IMAP")]
        [PlatformAttribute("Imap", "imap")]
        Imap = 8,

        [Description("File System")]
        [PlatformAttribute("File System", "filesystem")]
        FileSystem = 9,

        [Description("Dropbox")]
        [PlatformAttribute("Dropbox", "dropbox")]
        Dropbox = 10,

        [Description("Box")]
        [PlatformAttribute("Box", "box")]
        Box = 11,

        [Description("PST Archive")]
        [PlatformAttribute("PST Archive", "pst")]
        Pst = 12,

        [Description("Mail Archive")]
        [PlatformAttribute("Mail Archive", "mbox")]
        MailArchive = 13,

        [Description("Exchange Online Archive")]
        [PlatformAttribute("Online Archive", "365archive")]
        Office365OnlineArchive = 14,

        [Description("SharePoint 2013/2016")]
        [PlatformAttribute("SharePoint", "sharepoint")]
        SharePoint = 15,

        /// <summary>
        /// Value 16 is skipped before HostedExchange, and 18 and 19 after it, so numbers do not
        /// follow member order.
        /// </summary>
        [Description("Hosted Exchange")]
        [PlatformAttribute("Hosted Exchange", "hosted-exchange")]
        HostedExchange = 17,

        [Description("Google Vault")]
        [PlatformAttribute("Vault", "vault")]
        GoogleVault = 20,

        [Description("Azure Storage")]
        [PlatformAttribute("Azure Storage", "azurestorage")]
        AzureStorage = 21,

        [Description("Google Cloud Storage")]
        [PlatformAttribute("Google Cloud Storage", "googlecloudstorage")]
        GoogleCloudStorage = 22,

        [Description("Oracle Communications")]
        [PlatformAttribute("Oracle Communications", "oracleCommunications")]
        OracleCommunications = 23,

        [Description("Google Takeout")]
        [PlatformAttribute("Google Takeout", "googleTakeout")]
        GoogleTakeout = 24,

        [Description("Amazon S3")]
        [PlatformAttribute("Amazon S3", "amazonstorage")]
        AmazonStorage = 25,

        /// <summary>
        /// Unlike every other member, DummyPlatform has no Description attribute, so a Description
        /// lookup on it finds none.
        /// </summary>
        [PlatformAttribute("Test", "dummyplatform")]
        DummyPlatform = 99,
    }
}
