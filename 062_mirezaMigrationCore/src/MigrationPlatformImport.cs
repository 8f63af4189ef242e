/*
 * Lists destination platforms for import, with explicit numbers 0 to 49 and no gaps; only the
 * first twelve, up to AmazonStorage, carry display text. Members that share a name with the export
 * list do not share its numbers. Office365 is 8 here but 16 there, GoogleVault is 1 here but 32
 * there, and None is 12 here but 43 there. Converting between the two lists by casting the integer
 * therefore gives a different member, so match by name instead.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum MigrationPlatformImport
    {
        [Description("Google Workspace")] GoogleApps = 0,
        [Description("Google Vault")] GoogleVault = 1,

        [Description("Microsoft Exchange 2007 SP1+/BPOS")]
        Exchange2007 = 2,

        [Description("Microsoft Exchange 2010 SP2+")] Exchange2010 = 3,
        [Description("Microsoft Exchange 2013")] Exchange2013 = 4,
        [Description("Microsoft Exchange 2016")] Exchange2016 = 5,
        [Description("Microsoft Exchange 2019 or Higher")] Exchange2019 = 6,
        [Description("Microsoft Exchange/Office 365 Online Archive")]
        ExchangeOnlineArchive = 7,
        [Description("Microsoft Office 365")] Office365 = 8,

        [Description("Azure Storage")] AzureStorage = 9,
        [Description("Google Cloud Storage")] GoogleCloudStorage = 10,
        [Description("Amazon S3")] AmazonStorage = 11,
        /// <summary>
        /// None is 12, so the default 0 is GoogleApps, not None.
        /// </summary>
        None = 12,
        Exchange = 13,
        SharePoint = 14,
        SharePoint2013 = 15,
        Dropbox = 16,
        Box = 17,
        CalDAV = 18,
        CloudStorageImports = 19,
        GoogleDrive = 20,
        GoogleShared = 21,
        GoogleAdmin = 22,
        GoogleAdminPowerShell = 23,
        GoogleCloudStorageToGMailImport = 24,
        GooglePlatform = 25,
        GooglePlatformFull = 26,
        GoogleToSlack = 27,
        GoogleWorkspaceFile = 28,
        GDrive_Migration = 29,
        Google_Shared_Drive_Migration = 30,
        Google_User_Content_Delegated_Takeout_Migration = 31,
        Google_User_Content_Manager_Migration = 32,
        VaultSmallScale = 33,
        MigrationB2B = 34,
        O365Group = 35,
        Office365CSV = 36,
        Office365CloudApp = 37,
        Office365CommunityDiscussions = 38,
        PublicFolder = 39,
        Team = 40,
        Tenant2Tenant = 41,
        Slack = 42,
        iCloud = 43,
        GroupWise = 44,
        IceWarp = 45,
        Notes = 46,
        OneOffice = 47,
        PST = 48,
        Zimbra = 49
    }
}
