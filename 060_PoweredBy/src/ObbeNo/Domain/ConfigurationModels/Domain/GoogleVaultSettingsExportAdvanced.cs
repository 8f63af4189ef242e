/*
 * Holds the advanced Google Vault export settings. Every property carries localization keys, a
 * ConfigurationMap key and a SettingsSection tag, grouping them under VaultOptions,
 * MessageOptions, MailArchiveOptions or ChatOptions. DataAnnotations attributes constrain only
 * some properties: Range on the polling interval and the two concurrency limits, Required on the
 * archive label, and a character filter on the chats label. The rest accept any value, including
 * null.
 */
using mireza.Migration.Core;

using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class GoogleVaultSettingsExportAdvanced
{
    /// <summary>
    /// Range(1, 60) rejects 0, so a set interval is at least 1; null skips the check.
    /// </summary>
    [Localization("Configuration.Export_GoogleVault_PollingInterval_Name", "Configuration.Export_GoogleVault_PollingInterval_Description")]
    [Range(1, 60)]
    [SettingsSection("VaultOptions")]
    [ConfigurationMap("GoogleVaultExportPollingInterval")]
    public int? GoogleVaultPollingInterval { get; set; }

    /// <summary>
    /// The three search-term strings have no validation attribute, so null, empty or any text is
    /// accepted here.
    /// </summary>
    [Localization("Configuration.Export_GoogleVault_MailSearchTerm_Name", "Configuration.Export_GoogleVault_MailSearchTerm_Description")]
    [SettingsSection("VaultOptions")]
    [ConfigurationMap("GoogleVaultExportMailSearchTerm")]
    public string? GoogleVaultMailSearchTerm { get; set; }

    [Localization("Configuration.Export_GoogleVault_ChatSearchTerm_Name", "Configuration.Export_GoogleVault_ChatSearchTerm_Description")]
    [SettingsSection("VaultOptions")]
    [ConfigurationMap("GoogleVaultExportChatSearchTerm")]
    public string? GoogleVaultChatSearchTerm { get; set; }

    [Localization("Configuration.Export_GoogleVault_DriveSearchTerm_Name", "Configuration.Export_GoogleVault_DriveSearchTerm_Description")]
    [SettingsSection("VaultOptions")]
    [ConfigurationMap("GoogleVaultExportDriveSearchTerm")]
    public string? GoogleVaultDriveSearchTerm { get; set; }

    /// <summary>
    /// Range(1, 10) rejects 0 and 11, so a set limit stays between 1 and 10; the export limit below
    /// uses the same bounds.
    /// </summary>
    [Localization("Configuration.Export_GoogleVault_ConcurrentDownloadLimit_Name", "Configuration.Export_GoogleVault_ConcurrentDownloadLimit_Description")]
    [Range(1, 10)]
    [SettingsSection("VaultOptions")]
    [ConfigurationMap("GoogleVaultExportConcurrentDownloadLimit")]
    public int? GoogleVaultConcurrentDownloadLimit { get; set; }

    [Localization("Configuration.Export_GoogleVault_ConcurrentExportLimit_Name", "Configuration.Export_GoogleVault_ConcurrentExportLimit_Description")]
    [Range(1, 10)]
    [SettingsSection("VaultOptions")]
    [ConfigurationMap("GoogleVaultExportConcurrentExportLimit")]
    public int? GoogleVaultConcurrentExportLimit { get; set; }

    /// <summary>
    /// Not nullable and has no validation attribute, so the value is neither required nor checked
    /// for format here.
    /// </summary>
    [Localization("Configuration.Export_GoogleVault_ExportTimeZone_Name", "Configuration.Export_GoogleVault_ExportTimeZone_Desc")]
    [SettingsSection("VaultOptions")]
    [ConfigurationMap("GoogleVaultExportTimeZone")]
    public string GoogleVaultExportTimeZone { get; set; }

    [Localization("Configuration.Export_GoogleVault_PreserveMattersOnCompletion_Name", "Configuration.Export_GoogleVault_PreserveMattersOnCompletion_Desc")]
    [SettingsSection("VaultOptions")]
    [ConfigurationMap("GoogleVaultExportPreserveMattersOnCompletion")]
    public bool? GoogleVaultPreserveMattersOnCompletion { get; set; }

    /// <summary>
    /// The list starts as null and has no constraint, so callers must handle a missing list as well
    /// as an empty one.
    /// </summary>
    [Localization("Configuration.Export_MailArchive_SpecialFolderNames_Name", "Configuration.Export_MailArchive_SpecialFolderNames_Description")]
    [SettingsSection("MessageOptions")]
    [ConfigurationMap("GoogleVaultArchiveSpecialFolderNames")]
    public List<string> GoogleVaultSpecialFolderNames { get; set; }

    [Localization("Configuration.Export_MailArchive_AutoMessageIds_Name", "Configuration.Export_MailArchive_AutoMessageIds_Description")]
    [SettingsSection("MessageOptions")]
    [ConfigurationMap("GoogleVaultArchiveAutoMessageIds")]
    public bool? GoogleVaultAutoMessageIds { get; set; }

    [Localization("Configuration.Export_GoogleVault_Export_Spam_Name", "Configuration.Export_GoogleVault_Export_Spam_Desc")]
    [SettingsSection("MessageOptions")]
    [ConfigurationMap("GoogleVaultMigrateSpam")]
    public bool? GoogleVaultMigrateSpam { get; set; }

    /// <summary>
    /// The initializer gives a new instance SingleFolder even if this property is never assigned.
    /// It stays null only when something sets null explicitly.
    /// </summary>
    [Localization("Configuration.Export_MailArchive_DestinationFolderType_Name", "Configuration.Export_MailArchive_DestinationFolderType_Description")]
    [SettingsSection("MailArchiveOptions")]
    [ConfigurationMap("GoogleVaultArchiveDestinationFolderType")]
    public GoogleVaultArchiveDestinationFolderType? GoogleVaultDestinationFolderType { get; set; } = GoogleVaultArchiveDestinationFolderType.SingleFolder;

    /// <summary>
    /// RequiredAttribute rejects null, and with its default AllowEmptyStrings of false it also
    /// rejects "" and whitespace-only text. This is the only mandatory property in the class.
    /// </summary>
    [Localization("Configuration.Export_MailArchive_ArchiveLabel_Name", "Configuration.Export_MailArchive_ArchiveLabel_Description")]
    [Required]
    [SettingsSection("MailArchiveOptions")]
    [ConfigurationMap("GoogleVaultArchiveLabel")]
    public string GoogleVaultArchiveLabel { get; set; }

    [Localization("Configuration.Export_Google_MigrateChats_Name", "Configuration.Export_Google_MigrateChats_Description")]
    [SettingsSection("ChatOptions")]
    [ConfigurationMap("GoogleExportMigrateChats")]
    public bool? MigrateChats { get; set; }

    /// <summary>
    /// The pattern needs one or more characters, none from the listed punctuation set. For example,
    /// "Team Chats" passes because space is not excluded, and "Chats.old" fails on the dot.
    /// RegularExpressionAttribute treats null and empty as valid, so an unset label is not rejected
    /// by this attribute.
    /// </summary>
    [Localization("Configuration.Export_Google_ChatsLabel_Name", "Configuration.Export_Google_ChatsLabel_Description")]
    [RegularExpression("^[^!~`@#$%\\^&*()+={}\\[\\]|:;\"'<>.?\\/.]+$")]
    [SettingsSection("ChatOptions")]
    [ConfigurationMap("GoogleExportChatsLabel")]
    public string ChatsLabel { get; set; }
}
