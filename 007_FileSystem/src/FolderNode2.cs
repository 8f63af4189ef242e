/*
 * Represents one folder in a browsable file system tree, with the node's Id holding its full path.
 * GetSubFolders checks that the path is reachable, lists its directories and builds a child node
 * for each, carrying the combined path, the owner account and the last write time. ListDrives
 * builds one root node per drive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using mireza.Migration.Core;
using mireza.Migration.FileSystem;
using DirectoryInfo = System.IO.DirectoryInfo;
using Path = System.IO.Path;

internal sealed partial class FolderNode2 : FileSystemFolderExplorer.BaseFolderNode
{
    public FolderNode2(string id, string name, string owner, DateTime? lastModified)
        : base(id, name, owner, lastModified)
    {
    }

    public override IList<FileSystemFolderExplorer.BaseFolderNode> GetSubFolders()
    {
        try
        {
            mireza.Migration.Core.Windows.WindowsFileUtils.EnsureUncAvailability(Id);
            // ToArray runs CreateChildNode inside the try, so errors raised while building
            // children are caught too.
            return new DirectoryInfo(Id).GetDirectories().Select(CreateChildNode).ToArray();
        }
        catch
        {
            // Any failure, such as an unreachable share or denied access, looks the same to
            // callers as a folder with no subfolders.
            return new FileSystemFolderExplorer.BaseFolderNode[0];
        }
    }

    public static IList<FolderNode2> ListDrives()
    {
        return System.IO.DriveInfo.GetDrives().Select(CreateDriveNode).ToArray();
    }

    private FileSystemFolderExplorer.BaseFolderNode CreateNode(string parentPath, DirectoryInfo directory)
    {
        // Example: parent "C:\Data" and directory "Logs" give "C:\Data\Logs".
        string path = Path.Combine(parentPath, directory.Name);
        // An error reading the security descriptor, or an owner SID with no matching account, leaves
        // the owner null for this folder only.
        string owner;
        try
        {
            DirectorySecurity security = directory.GetAccessControl();
            owner = security.GetOwner(typeof(NTAccount)).Value;
        }
        catch (Exception)
        {
            owner = null;
        }
        return new FolderNode2(path, directory.Name, owner, directory.LastWriteTime);
    }

    private static string GetDriveLabel(System.IO.DriveInfo drive)
    {
        // Substring keeps the drive letter and colon, so "C:\" becomes "C:".
        return string.Format(StringResolver.aek(-2004222728), drive.VolumeLabel, drive.Name.Substring(0, 2));
    }

    private FileSystemFolderExplorer.BaseFolderNode CreateChildNode(DirectoryInfo directory)
    {
        return CreateNode(Id, directory);
    }
}
