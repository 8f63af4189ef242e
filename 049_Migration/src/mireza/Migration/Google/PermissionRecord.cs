namespace mireza.Migration.Google
{
    /// <summary>
    /// One Drive permission reduced to what the migration compares: who (address, domain or "anyone"),
    /// the permission type, the role and the permission id (kept in Scope).
    /// </summary>
    public class PermissionRecord
    {
        public string User { get; set; }

        public string PermissionType { get; set; }

        public string Role { get; set; }

        public string Scope { get; set; }
    }

    /// <summary>
    /// Drive permission types as the Drive API names them.
    /// </summary>
    public static class PermissionType
    {
        public const string User = "user";
        public const string Group = "group";
        public const string Domain = "domain";
        public const string Anyone = "anyone";
    }

    /// <summary>
    /// Drive permission roles as the Drive API names them.
    /// </summary>
    public static class PermissionRole
    {
        public const string Owner = "owner";
        public const string Writer = "writer";
        public const string Commenter = "commenter";
        public const string Reader = "reader";
    }
}
