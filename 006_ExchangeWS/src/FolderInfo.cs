using System;
using mireza.Migration.Core;
using Independentsoft.Exchange;

/// <summary>
/// Plain holder for one folder's type, name and identifier as used by the exporter; Dispose
/// releases nothing.
/// </summary>
internal sealed class FolderInfo : IDisposable
{
    /// <summary>
    /// Folder type Field
    /// </summary>
    private BasicFolderType folderType;

    /// <summary>
    /// Folder name Field
    /// </summary>
    private string folderName;

    /// <summary>
    /// Folder id Field
    /// </summary>
    private FolderId folderId;

    /// <summary>
    /// Initializes a new instance of the <see cref="FolderInfo" /> class.
    /// </summary>
    public FolderInfo()
    {
    }

    /// <summary>
    /// Dispose method
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Gets the type.
    /// </summary>
    /// <value>
    /// The type of the folder.
    /// </value>
    public BasicFolderType GetFolderType()
    {
        // The type decides whether the public folder restriction applies during export.
        return this.folderType;
    }

    /// <summary>
    /// Sets the type of the folder.
    /// </summary>
    /// <value>
    /// The type of the folder.
    /// </value>
    public void SetFolderType(BasicFolderType folderType)
    {
        this.folderType = folderType;
    }

    /// <summary>
    /// Gets the name of the folder.
    /// </summary>
    /// <value>
    /// The name of the folder.
    /// </value>
    public string GetFolderName()
    {
        return this.folderName;
    }

    /// <summary>
    /// Sets the name of the folder.
    /// </summary>
    /// <value>
    /// The name of the folder.
    /// </value>
    public void SetFolderName(string folderName)
    {
        this.folderName = folderName;
    }

    /// <summary>
    /// Gets the exchange folder id.
    /// </summary>
    /// <value>
    /// The exchange folder id.
    /// </value>
    public FolderId GetFolderId()
    {
        // This identifier is passed straight to FindItem, so it must be set before the folder is
        // exported.
        return this.folderId;
    }

    /// <summary>
    /// Sets the exchange folder id.
    /// </summary>
    /// <value>
    /// The exchange folder id.
    /// </value>
    public void SetFolderId(FolderId folderId)
    {
        this.folderId = folderId;
    }
}
