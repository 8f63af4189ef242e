/// <summary>
/// Kind of a parent folder name tracked by PathChangeTracker: a Gmail label only adds to the earlier names.
/// </summary>
internal enum ParentFolderKind
{
    Folder,
    Collection,
    GmailLabel
}
