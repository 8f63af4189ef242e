/*
 * Declares the settings for an export to a file-system mail archive on top of
 * ConnectionsDetailsBase. Each property maps to a FileSystemArchive* config key through
 * ConnectionConfigMap with PlatformConnectionType.Export. ArchiveLabel is the only required value,
 * and no property has a pattern.
 */
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Connections;

[Serializable]
public class ConnectionDetailsMailArchiveModel : ConnectionsDetailsBase
{
    public ConnectionDetailsMailArchiveModel()
    {
    }

    /// <summary>
    /// The only property here without IsHashed. The empty constructor does not set it, so it stays
    /// null until it is assigned.
    /// </summary>
    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_MailArchive_SpecialFolderNames_Name", "Configuration.Export_MailArchive_SpecialFolderNames_Description")]
    [ConnectionConfigMap("FileSystemArchiveSpecialFolderNames", PlatformConnectionType.Export)]
    public List<NameValueStringPair> SpecialFolderNames { get; set; }

    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_MailArchive_AutoMessageIds_Name", "Configuration.Export_MailArchive_AutoMessageIds_Description")]
    [IsHashed]
    [ConnectionConfigMap("FileSystemArchiveAutoMessageIds", PlatformConnectionType.Export)]
    public bool AutoMessageIds { get; set; }

    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_MailArchive_DestinationFolderType_Name", "Configuration.Export_MailArchive_DestinationFolderType_Description")]
    [IsHashed]
    [ConnectionConfigMap("FileSystemArchiveDestinationFolderType", PlatformConnectionType.Export)]
    public FileSystemArchiveDestinationFolderType DestinationFolderType { get; set; }

    /// <summary>
    /// Required, but no pattern limits its content.
    /// </summary>
    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_MailArchive_ArchiveLabel_Name", "Configuration.Export_MailArchive_ArchiveLabel_Description")]
    [LocalizedRequired]
    [IsHashed]
    [ConnectionConfigMap("FileSystemArchiveLabel", PlatformConnectionType.Export)]
    public string ArchiveLabel { get; set; }

    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_MailArchive_FormatType_Name", "Configuration.Export_MailArchive_FormatType_Description")]
    [IsHashed]
    [ConnectionConfigMap("FileSystemArchiveFormatType", PlatformConnectionType.Export)]
    public FileSystemArchiveFormatType FormatType { get; set; }
}
