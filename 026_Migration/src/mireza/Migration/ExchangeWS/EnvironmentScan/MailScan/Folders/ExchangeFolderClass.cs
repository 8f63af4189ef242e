namespace mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders
{
    /// <summary>
    /// Exchange folder class
    /// </summary>
    public enum ExchangeFolderClass
    {
        /// <summary>
        /// Email
        /// </summary>
        Email,
        /// <summary>
        /// Calendar
        /// </summary>
        Calendar,
        /// <summary>
        /// Task
        /// </summary>
        Task,
        /// <summary>
        /// Contact
        /// </summary>
        Contact,
        /// <summary>
        /// Note
        /// </summary>
        StickyNote,
        /// <summary>
        /// Other
        /// </summary>
        Other
    }
}
