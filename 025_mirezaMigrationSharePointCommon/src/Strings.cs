namespace mireza.Migration.SharePoint.Common
{
    /// <summary>Names and texts shared by the SharePoint common classes.</summary>
    internal static class Strings
    {
        public const string LoggerName = "SharePoint";

        /// <summary>Property-bag key of a list's root folder that holds the folder's unique id ("{guid}").</summary>
        public const string RootFolderUniqueId = "vti_x005f_listname";

        /// <summary>Property-bag key under which a migrated library keeps the id of the list it came from.</summary>
        public const string SourceListId = "SourceListId";

        public const string LibraryCreationFailedPossibleCauseAreAlreadyInUseByOtherMigration =
            "The document library could not be created; it may already be in use by another migration.";

        public const string LibraryUpdateFailedPossibleCauseAreAlreadyInUseByOtherMigration =
            "The document library properties could not be updated; it may already be in use by another migration.";

        public const string DashAndSpace = " - ";
    }
}
