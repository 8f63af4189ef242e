/*
 * Holds the settings for a PST archive connection: label and naming method, encoding, excluded
 * item classes, special folder names and flags for duplicates, drafts and missing IDs.
 */
using mireza.Common;
using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections.ParameterModels;

public class PstArchiveSettingsParams : IPlatformConnectionSettingsParams
{
    public bool AllowDuplicateMessages { get; set; }
    public string ArchiveLabel { get; set; } = string.Empty;
    public PstArchiveNaming ArchiveLabelMethod { get; set; }
    public bool AutoGenerateMissingMessageIds { get; set; }
    /// <summary>
    /// Both lists start empty, never null, unless a caller assigns null.
    /// </summary>
    public List<string> ExcludedItemClasses { get; set; } = [];
    public bool IncludeFoldersWithMissingContainerIds { get; set; }
    public bool MigrateDrafts { get; set; }
    public string PstEncoding { get; set; } = string.Empty;
    public List<NameValueStringPair> PstSpecialFolderNames { get; set; } = [];
}
