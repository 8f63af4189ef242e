namespace mireza.Common
{
    /// <summary>
    /// Says whether the backing file is removed or kept.
    /// </summary>
    public enum BackingFileOperation
    {
        Delete,
        Persist,
        /// <summary>
        /// Leaves the backing file as it is (the default of MailMessageUtils' file operations).
        /// </summary>
        None
    }
}
