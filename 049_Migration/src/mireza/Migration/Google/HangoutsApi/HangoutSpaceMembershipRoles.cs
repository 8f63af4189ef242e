namespace mireza.Migration.Google.HangoutsApi
{
    /// <summary>
    /// Roles in  a Google Chat space.
    /// </summary>
    public class HangoutSpaceMembershipRoles
    {
        /// <summary>
        /// Regular Google chat space membership.
        /// </summary>
        public static string DEFAULT = "ROLE_MEMBER";

        /// <summary>
        /// A Google Chat space membership assigned to a user or to a a bot.
        /// </summary>
        public static string MEMBER = "ROLE_MEMBER";

        /// <summary>
        /// Administrator Google Chat space membership.
        /// </summary>
        public static string MANAGER = "ROLE_MANAGER";

    }
}
