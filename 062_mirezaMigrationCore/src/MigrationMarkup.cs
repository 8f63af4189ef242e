namespace mireza.Migration.Core
{
    /// <summary>
    /// The form in which exported migration data is kept: the default stores, or JSON files whose
    /// folders use the 'RootFolderPath/FolderPath' folder ids.
    /// </summary>
    public enum MigrationMarkup
    {
        Default,
        Json
    }
}
