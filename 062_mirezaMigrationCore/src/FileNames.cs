namespace mireza.Migration.Core
{
    /// <summary>
    /// Names (prefixes) of the engine's own cache databases in a migration's Static folder.
    /// </summary>
    public static class FileNames
    {
        /// <summary>
        /// The OAuth token cache (Box, Google); also the user id its rows are stored under, so the
        /// cache is one file for all users.
        /// </summary>
        public const string OAUTH_COACH_INTERNAL_DB_V2_NAME = "oauth-v2-";

        /// <summary>The Dropbox authorization cache.</summary>
        public const string DROPBOX_AUTH_DB = "dropbox-";
    }
}
