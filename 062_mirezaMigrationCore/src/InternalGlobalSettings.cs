namespace mireza.Migration.Core
{
    /// <summary>
    /// Values shared by every user of a migration.
    /// </summary>
    public static class InternalGlobalSettings
    {
        /// <summary>
        /// The user id under which objects that belong to no single user (the centralised cloud
        /// objects, certificates) are stored.
        /// </summary>
        public const string GlobalObjectUserId = "GlobalObjects";
    }
}
