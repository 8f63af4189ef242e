namespace mireza.Migration.Pst
{
    /// <summary>
    /// Result texts of the PST note exporter.
    /// </summary>
    internal static class Resources
    {
        public const string NotesCollection_ProcessItem_Note___0__has_been_processed_ = "Note {0} has been processed";

        public const string NotesCollection_ProcessItem_Already_exists_ = "Already exists";
    }
}
