/*
 * Exposes a PST Folder through IFolderWrapper, with each read-only property reading straight
 * through to the wrapped folder.
 */
using mireza.Migration.Pst.Wrappers;
using Independentsoft.Pst;

/// <summary>
/// Wrapper for Folder class.
/// </summary>
internal sealed class FolderWrapper : IFolderWrapper
{
    private readonly Folder outter;

    internal FolderWrapper(Folder folder)
    {
        outter = folder;
    }

    public long Id => outter.Id;

    public string DisplayName => outter.DisplayName;

    public string ContainerClass => outter.ContainerClass;

    public int ItemCount => outter.ItemCount;

    public bool HasSubFolders => outter.HasSubFolders;
}
