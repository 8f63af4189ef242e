using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

/// <summary>
/// Settings for a file-system mail archive source. Unlike the IMAP model, these members are not
/// nullable, so an unset value falls back to its default.
/// </summary>
public class MailArchiveExportSettings
{
    /// <summary>
    /// Gets or sets the special folder names.
    /// </summary>
    /// <value>The special folder names.</value>
    [ConfigurationMap( "FileSystemArchiveSpecialFolderNames" )]
    public List<string> SpecialFolderNames { get; set; } = null!;

    /// <summary>
    /// Gets or sets a value indicating whether [automatic message ids].
    /// </summary>
    /// <value><c>true</c> if [automatic message ids]; otherwise, <c>false</c>.</value>
    [ConfigurationMap( "FileSystemArchiveAutoMessageIds" )]
    public bool AutoMessageIds { get; set; } = false;

    /// <summary>
    /// Gets or sets the type of the destination folder.
    /// </summary>
    /// <value>The type of the destination folder.</value>
    [ConfigurationMap( "FileSystemArchiveDestinationFolderType" )]
    public FileSystemArchiveDestinationFolderType DestinationFolderType { get; set; }

    /// <summary>
    /// Gets or sets the archive label.
    /// </summary>
    /// <value>The archive label.</value>
    [ConfigurationMap( "FileSystemArchiveLabel" )]
    public string? ArchiveLabel { get; set; }

    /// <summary>
    /// Gets or sets the type of the format.
    /// </summary>
    /// <value>The type of the format.</value>
    [ConfigurationMap( "FileSystemArchiveFormatType" )]
    public FileSystemArchiveFormatType FormatType { get; set; }
}
