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
        None,

        // Other names callers give the operations above.
        DeleteOnDispose = Delete,
        DeleteBackingFileOnDispose = Delete,
        SelfCleaning = Delete,
        NoDelete = Persist,
        Save = Persist,
        Preserve = Persist,
        Create = Persist
    }
}
