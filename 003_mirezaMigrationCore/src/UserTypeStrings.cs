/*
 * String constants spelled exactly like the UserType member names, so each one equals the matching
 * member's ToString() result.
 */
namespace mireza.Migration.Core
{
    /// <summary>
    /// These are const values, so they are copied into calling assemblies at compile time, and
    /// changing one means rebuilding those assemblies.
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
    }
}
