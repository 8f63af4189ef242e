/*
 * Defines the account, item and stage kinds the migration code tells apart, plus string constants
 * for some of these kinds.
 */
namespace mireza.Migration.Core
{
   /// <summary>
   /// No member has an explicit value, so each number follows its position: User is 0, Resource 1,
   /// DistributionList 2, and so on. Inserting or reordering members shifts every later number and
   /// breaks any value stored as an integer. A default UserType is User, not Unknown.
   /// </summary>
   public enum UserType
   {
      User,
      Resource,
      DistributionList,
      ExternalEntity,
      Group,
      PublicFolder,
      TeamSite,
      TeamDrive,
      UnifiedGroup,
      MicrosoftTeam,
      GoogleSpace,
      Email,
      Document,
      OAuthToken,
      Chat,
      Exchange,
      News,
      Mailbox,
      Mail,
      Archive,
      ExchangeArchive,
      AzureTenantAll,
      OneMail,
      KonsolMail,
      Drive,
      All,
      ActiveDirectory,
      Directory,
      Forums,
      DiscussionsImport,
      Correspondence,
      Permissions,
      OneDrive,
      USER_RESOURCE_FOLDER,
      SharedMailbox,
      Unknown,
      TeamChannel,
      TeamChannelDocument,
      TeamDocument,
      TeamsDocument,
      PublicFolderDocument,
      GoogleGroupMail,
      GoogleContact,
      GoogleUser,
      GoogleUserOnDisk,
      Vault,
      Regular,
      Teacher,
      Alias,
      Privilege,
      Mbox,
      ExportedUser,
      File,
      Domain,
      TeamChatMessages,
      ContactGroup,
      Calendar,
      MyOneDrive,
      Root,
      ArchiveSite,
      LineDrive,
      Planner,
      SharePoint,
      SharePointOnline,
      SharePointTeamSitesMysite,
      ResourceAsFileSystem,
      Both,
      OnlyMigration,
      m365secondStageImpersonate,
      google2secondStageImpersonate,
      ADMINDELEGATED,
      ADMINDELEGATEDMBX,
      SystemAddressBook,
      EwsLicensingArchived,
      EwsLicensingUser,
      EwsLicensingShared,
      Flickr,
      DropboxAccount,
      TeamSpaceFolder,
      PersonalStorage,
      SharedStorage,
      GroupStorage,
      MAILDATABASE,
      ResourceDelegate,
   }

   /// <summary>
   /// Each constant spells the name of the UserType member with the same name, so it equals that
   /// member's ToString result. It can be used where a compile-time constant is required, such as a
   /// switch label or an attribute argument.
   /// </summary>
   public static class UserTypeStrings
   {
      public const string User = "User";
      public const string Resource = "Resource";
      public const string DistributionList = "DistributionList";
      public const string ExternalEntity = "ExternalEntity";
      public const string Group = "Group";
      public const string PublicFolder = "PublicFolder";
      public const string TeamSite = "TeamSite";
      public const string TeamDrive = "TeamDrive";
      public const string UnifiedGroup = "UnifiedGroup";
      public const string MicrosoftTeam = "MicrosoftTeam";
      public const string GoogleSpace = "GoogleSpace";
   }
}
