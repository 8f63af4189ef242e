namespace mireza.Migration.SharePoint.Common
{
    /// <summary>Mail-header names and markers TeamMessageBuilder uses when it turns a Teams channel
    /// message into a mail message and back; the source file was missing. Written from the caller:
    /// a "Document-Reference" header holds "url;name=&lt;file name&gt;;type=&lt;content type&gt;".</summary>
    public static class Settings
    {
        /// <summary>Graph chatMessage importance "normal"; any other value flags the mail.</summary>
        public const string IMPORTANCE_NORMAL = "normal";
        public const string REFERENCES_HEADER_NAME = "References";
        public const string IN_REPLY_TO_HEADER_NAME = "In-Reply-To";
        public const string FILE_NAME_PAIR = "name=";
        public const string DOCUMENT_TYPE_PAIR = "type=";
    }

    /// <summary>Constants O365GroupExporterHelper reads through "using static" (source file missing).</summary>
    public static class UserDirectoryMigrationHelper
    {
        public static class WorkspaceConstants
        {
            /// <summary>Google Workspace group member type of a service account; Graph wants "service".</summary>
            public const string GroupMemberType_Machine = "MACHINE";
            /// <summary>Graph channel membershipType of a private channel.</summary>
            public const string Teams_PrivateChannel = "private";
        }
    }
}
