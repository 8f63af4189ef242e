/*
 * Holds the settings for a file system connection: the excluded account permissions, the sharing
 * mode and three on/off options.
 */
using System.Collections.Generic;
using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections.ParameterModels;

public class FileSystemSettingsParams : IPlatformConnectionSettingsParams
{
    public FileSystemSettingsParams() { }

    /// <summary>
    /// Starts as an empty list, so it can be added to without a null check unless a caller assigns
    /// null.
    /// </summary>
    public List<string> ExcludedAccountPermissions { get; set; } = [];
    public DocumentEmailSharingType FileSystemDocumentSharing { get; set; }
    public bool MigrateTopLevelFolder { get; set; }
    public bool ResolveEmailAddresses { get; set; }
    public bool SetMigratingUserAsOwner { get; set; }
}
