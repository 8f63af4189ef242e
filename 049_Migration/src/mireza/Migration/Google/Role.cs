namespace mireza.Migration.Google
{
    /// <summary>
    /// Roles of a Drive permission as the Drive API names them.
    /// </summary>
    public static class Role
    {
        public const string FILE_ROLE_OWNER = "owner";
        public const string FILE_ROLE_ORGANIZER = "organizer";
        public const string FILE_ROLE_FILEORGANIZER = "fileOrganizer";
        public const string FILE_ROLE_WRITER = "writer";
        public const string FILE_ROLE_CONTRIBUTOR = "contributor";
        public const string FILE_ROLE_COMMENTER = "commenter";
        public const string FILE_ROLE_READER = "reader";
    }
}
