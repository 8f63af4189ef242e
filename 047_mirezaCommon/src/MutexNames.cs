namespace mireza.Common
{
    /// <summary>
    /// Names of the machine-wide mutexes (MutexLocker) that serialize access to a shared resource
    /// across worker processes.
    /// </summary>
    public static class MutexNames
    {
        /// <summary>Guards the Notes directory / user cache reads and writes of one machine.</summary>
        public const string NotesDatabaseAccess = "Global\\NotesDatabaseAccess";
    }
}
