namespace mireza.Migration.Core
{
    /// <summary>
    /// Names of item containers that folder ids are built from.
    /// </summary>
    public static class ItemType
    {
        /// <summary>
        /// The container that shared drives had under their former name; orphan folder ids start
        /// with it.
        /// </summary>
        public const string LEGACY_SHARED_DRIVES_CONTAINER_NAME = "Team Drives";
    }
}
