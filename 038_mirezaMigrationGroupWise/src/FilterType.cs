namespace mireza.Migration.GroupWise
{
    /// <summary>
    /// What a GroupWise rule action becomes as an account filter: archive (delete), mark as read,
    /// or a label (move / apply to folder). None marks an action that is not migrated.
    /// </summary>
    internal enum FilterType
    {
        None,
        ArchiveIt,
        MarkAsRead,
        ApplyLabel
    }
}
