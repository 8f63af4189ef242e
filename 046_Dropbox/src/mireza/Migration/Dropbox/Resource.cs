namespace mireza.Migration.Dropbox
{
    /// <summary>
    /// Texts of the Dropbox service's log lines.
    /// </summary>
    internal static class Resource
    {
        /// <summary>Logged when calls are made with the team member's file access token.</summary>
        internal const string USING_MEMBER_FILE_ACCESS_TOKEN = "Using the team member file access token";
    }
}
