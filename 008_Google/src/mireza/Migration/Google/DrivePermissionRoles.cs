namespace mireza.Migration.Google
{
    /// <summary>
    /// Roles of a Drive permission as the Drive API names them (older Drive importer).
    /// </summary>
    internal static class DrivePermissionRoles
    {
        public const string Owner = "owner";
        public const string Organizer = "organizer";
        public const string Writer = "writer";
        public const string Commenter = "commenter";
        public const string Reader = "reader";
    }

    /// <summary>
    /// The Drive roles the older Drive importer compares by their names.
    /// </summary>
    internal enum DriveAclRoleEnum
    {
        OWNER,
        ORGANIZER,
        WRITER
    }

    /// <summary>
    /// The Drive permission scopes (types) the older Drive importer names.
    /// </summary>
    internal enum DriveAclScopeTypeEnum
    {
        USER,
        GROUP,
        DOMAIN,
        DEFAULT
    }
}
