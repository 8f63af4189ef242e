namespace mireza.Migration.FileSystem
{
    internal static class MigrationConstants
    {
        /// <summary>Joins a file's full path and the import user into the item's import name ("path->user").</summary>
        public const string UNC_SEPARATOR = "->";
    }
}
