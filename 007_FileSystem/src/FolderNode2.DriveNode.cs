using System.IO;
using mireza.Migration.FileSystem;

internal sealed partial class FolderNode2
{
    /// <summary>
    /// The node of a drive (its root directory), named by its label. A drive that is not ready
    /// (e.g. an empty card reader) keeps its name without a label.
    /// </summary>
    private static FolderNode2 CreateDriveNode(DriveInfo drive)
    {
        string name;
        try
        {
            name = drive.IsReady ? GetDriveLabel(drive) : drive.Name;
        }
        catch (IOException)
        {
            name = drive.Name;
        }
        if (string.IsNullOrEmpty(name)) name = drive.Name;

        return new FolderNode2(drive.RootDirectory.FullName, name, null, null);
    }
}
