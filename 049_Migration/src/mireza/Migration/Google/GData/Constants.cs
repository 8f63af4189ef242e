namespace mireza.Migration.Google.GData
{
    /// <summary>
    /// Names the Google Drive API gives to fixed folders.
    /// </summary>
    public static class Constants
    {
        /// <summary>The alias of the user's My Drive root folder in Drive API calls and parent lists.</summary>
        public const string RootFolderId = "root";
    }
}
