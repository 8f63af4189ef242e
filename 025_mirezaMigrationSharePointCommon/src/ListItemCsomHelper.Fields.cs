namespace mireza.Migration.SharePoint.Common
{
    public static partial class ListItemCsomHelper
    {
        /// <summary>
        /// Internal names of the list-item fields that the mapping reads.
        /// </summary>
        private static class Field
        {
            public const string Title = "Title";
            public const string FileRef = "FileRef";
            public const string Created = "Created";
            public const string Modified = "Modified";
            public const string Author = "Author";
            public const string Editor = "Editor";
            public const string ParentItemID = "ParentItemID";
            public const string DocumentDescription = "_ExtendedDescription";
            /// <summary>The document's file type as the library records it; it tells a OneNote
            /// notebook and a checked-out or pending document apart.</summary>
            public const string CheckInItems_Status = "HTML_x0020_File_x0020_Type";
        }

        /// <summary>
        /// Values of <see cref="Field.CheckInItems_Status"/> that the mapping tests for.
        /// </summary>
        private static class CheckInItemsStatus
        {
            public const string OneNoteNotebook = "OneNote.Notebook";
            public const string Checked_Out = "Checked_Out";
            public const string Pending = "Pending";
        }

        /// <summary>
        /// Fields of items that came from Google Workspace.
        /// </summary>
        private static class GoogleWorkspaceFields
        {
            public const string UniqueId = "UniqueId";
        }
    }
}
