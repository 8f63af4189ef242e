namespace mireza.Migration.SharePoint.O365Groups
{
    /// <summary>
    /// Enumerates different types of Microsoft Graph Token
    /// </summary>
    public enum GraphTokenType
    {
        /// <summary>
        /// On behalf of a user
        /// </summary>
        Delegate,

        /// <summary>
        /// Application type cert based
        /// </summary>
        Application,

        /// <summary>
        /// Authorization for a specific client
        /// </summary>
        ActiveDirectory
    }
}
