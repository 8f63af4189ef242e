namespace mireza.Migration.Google.Import.Spaces
{
    /// <summary>
    /// Names of the Google Chat API that the space builder writes: space type, member types,
    /// membership roles, the app's own member name, and the source tag of rehydration cards.
    /// </summary>
    public partial class ImportSpaceMessageBuilder
    {
        /// <summary>The Chat app itself as a member (the API's alias of the calling app).</summary>
        private const string BotIdentifier = "users/app";

        private static class GoogleSpaceTypeList
        {
            public const string SpaceTypeSpace = "SPACE";
        }

        private static class SpaceUserTypeList
        {
            public const string HumanUser = "HUMAN";
            public const string Bot = "BOT";
        }

        private static class MembershipRoleList
        {
            public const string MembershipRoleMEMBER = "ROLE_MEMBER";
            public const string MembershipRoleMANAGER = "ROLE_MANAGER";
        }

        private static class SourcePlatform
        {
            public const string SourcePlatformMSTeams = "MSTeams";
        }
    }
}
