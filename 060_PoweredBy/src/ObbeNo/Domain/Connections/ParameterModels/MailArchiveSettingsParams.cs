/*
 * Holds the settings for a mail archive connection: an archive label, an archive label method, an
 * archive format and a list of name/value folder-name pairs.
 */
using mireza.Common;
using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections.ParameterModels;

public class MailArchiveSettingsParams : IPlatformConnectionSettingsParams
{
    public string ArchiveLabel { get; set; } = string.Empty;
    public FileSystemArchiveDestinationFolderType ArchiveLabelMethod { get; set; }
    public bool AutoGenerateMissingMessageIds { get; set; }
    public FileSystemArchiveFormatType MailArchiveFormatType { get; set; }
    /// <summary>
    /// Starts as an empty list, so callers can add pairs without a null check.
    /// </summary>
    public List<NameValueStringPair> SpecialFolderNames { get; set; } = [];
}
