/*
 * Carries the state for processing a Dropbox folder listing: the item and folder callbacks, the
 * admin member id and the recursive flag are fixed at construction through private setters, while
 * folder path, depth, current entry, item list, path root and the alternate root flag are public
 * and can be changed as folders are walked. FolderDepth starts at 0 and the path values at null
 * until set.
 */
using System.Collections.Generic;
using mireza.Migration.Dropbox.Models.V2;

namespace mireza.Migration.Dropbox
{
  public class DropboxProcessItemArgs
  {
    private DropboxUserExporter.ProcessDropboxItemDelegate _processItem;
    private DropboxUserExporter.ProcessDropboxFolderDelegate _processFolder;
    private string _folderPath;
    private bool _isSharedDrive;
    private int _folderDepth;
    private string _adminMemberId;
    private DropboxListFolder.ListFolderEntry _entry;
    private List<DropboxListFolder.ListFolderEntry> _items;
    private bool _recursive;
    private string _pathRoot;

    /// <summary>
    /// Represents the arguments required for processing a folder.
    /// </summary>
    public DropboxProcessItemArgs(DropboxUserExporter.ProcessDropboxItemDelegate processItem, DropboxUserExporter.ProcessDropboxFolderDelegate processFolder, string adminMemberId, bool recursive = false)
    {
      ProcessItemDelegate(processItem);
      ProcessFolderDelegate(processFolder);
      SetAdminMemberId(adminMemberId);
      SetRecursive(recursive);
      // Items starts empty so entries can be added at once; its setter can still replace the list.
      Items = new List<DropboxListFolder.ListFolderEntry>();
    }

    public DropboxUserExporter.ProcessDropboxItemDelegate ProcessItem
    {
      get => _processItem;
    }

    private void ProcessItemDelegate(DropboxUserExporter.ProcessDropboxItemDelegate processItem)
    {
      _processItem = processItem;
    }

    public DropboxUserExporter.ProcessDropboxFolderDelegate ProcessFolder
    {
      get => _processFolder;
    }

    private void ProcessFolderDelegate(DropboxUserExporter.ProcessDropboxFolderDelegate processFolder)
    {
      _processFolder = processFolder;
    }

    public string FolderPath
    {
      get => _folderPath;
      set => _folderPath = value;
    }

    /// <summary>
    /// Backed by the _isSharedDrive field.
    /// </summary>
    public bool HasAlternateRoot
    {
      get => _isSharedDrive;
      set => _isSharedDrive = value;
    }

    public int FolderDepth
    {
      get => _folderDepth;
      set => _folderDepth = value;
    }

    public string AdminMemberId
    {
      get => _adminMemberId;
    }

    private void SetAdminMemberId(string adminMemberId)
    {
      _adminMemberId = adminMemberId;
    }

    public DropboxListFolder.ListFolderEntry Entry
    {
      get => _entry;
      set => _entry = value;
    }

    public List<DropboxListFolder.ListFolderEntry> Items
    {
      get => _items;
      set => _items = value;
    }

    public bool Recursive
    {
      get => _recursive;
    }

    private void SetRecursive(bool recursive)
    {
      _recursive = recursive;
    }

    public string PathRoot
    {
      get => _pathRoot;
      set => _pathRoot = value;
    }
  }
}
