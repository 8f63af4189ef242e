/*
 * Holds the advanced options for a Google Vault export as plain get/set properties over private
 * fields, with no logic between them. Attributes group the options into the VaultOptions,
 * MessageOptions, MailArchiveOptions and EmailOptions sections and declare localization keys and
 * validation rules. Setters store whatever they are given, so range and required rules apply only
 * where those attributes are evaluated. A freshly constructed instance holds 0 for the integer
 * limits, null for the strings and lists, false for the flags and the zero value of the enum.
 */
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using System.Collections.Generic;

namespace PoweredBy.Domain.ConfigurationModels
{
  public class GoogleVaultSettingsExportAdvancedModel : GoogleExportAdvancedModel
  {
    private int pollingInterval;
    private string mailSearchTerm;
    private string chatSearchTerm;
    private string driveSearchTerm;
    private int concurrentExportLimit;
    private int concurrentDownloadLimit;
    private string exportTimeZone;
    private bool preserveMattersOnCompletion;
    private List<NameValueStringPair> specialFolderNames;
    private bool autoMessageIds;
    private GoogleVaultArchiveDestinationFolderType destinationFolderType;
    private string archiveLabel;
    private bool migrateSpam;
    public GoogleVaultSettingsExportAdvancedModel()
    {
    }

    /// <summary>
    /// The declared range is 1 to 60 inclusive, whole numbers only. The setter checks nothing, so 0
    /// (the default) or 90 is stored as is and only fails where the attributes are evaluated.
    /// </summary>
    [Localization("Configuration.Export_GoogleVault_PollingInterval_Name", "Configuration.Export_GoogleVault_PollingInterval_Description")]
    [LocalizedRange(1, 60)]
    [LocalizedRequired]
    [IntegerOnly]
    [SettingsSection("VaultOptions")]
    public int GoogleVaultPollingInterval
    {
      get
      {
        return this.pollingInterval;
      }
      set
      {
        this.pollingInterval = value;
      }
    }

    /// <summary>
    /// Optional search term for mail with no required rule, so it may stay null. The chat and drive
    /// search terms below have the same shape.
    /// </summary>
    [Localization("Configuration.Export_GoogleVault_MailSearchTerm_Name", "Configuration.Export_GoogleVault_MailSearchTerm_Description")]
    [SettingsSection("VaultOptions")]
    public string GoogleVaultMailSearchTerm
    {
      get
      {
        return this.mailSearchTerm;
      }
      set
      {
        this.mailSearchTerm = value;
      }
    }

    [Localization("Configuration.Export_GoogleVault_ChatSearchTerm_Name", "Configuration.Export_GoogleVault_ChatSearchTerm_Description")]
    [SettingsSection("VaultOptions")]
    public string GoogleVaultChatSearchTerm
    {
      get
      {
        return this.chatSearchTerm;
      }
      set
      {
        this.chatSearchTerm = value;
      }
    }

    [Localization("Configuration.Export_GoogleVault_DriveSearchTerm_Name", "Configuration.Export_GoogleVault_DriveSearchTerm_Description")]
    [SettingsSection("VaultOptions")]
    public string GoogleVaultDriveSearchTerm
    {
      get
      {
        return this.driveSearchTerm;
      }
      set
      {
        this.driveSearchTerm = value;
      }
    }

    /// <summary>
    /// Declared range is 1 to 10, the same bounds as GoogleVaultConcurrentDownloadLimit. For
    /// example, 10 exports with 3 downloads lies within both ranges, while 0 for either, the value
    /// a new instance holds, lies outside.
    /// </summary>
    [Localization("Configuration.Export_GoogleVault_ConcurrentExportLimit_Name", "Configuration.Export_GoogleVault_ConcurrentExportLimit_Description")]
    [LocalizedRange(1, 10)]
    [LocalizedRequired]
    [IntegerOnly]
    [SettingsSection("VaultOptions")]
    public int GoogleVaultConcurrentExportLimit
    {
      get
      {
        return this.concurrentExportLimit;
      }
      set
      {
        this.concurrentExportLimit = value;
      }
    }

    [Localization("Configuration.Export_GoogleVault_ConcurrentDownloadLimit_Name", "Configuration.Export_GoogleVault_ConcurrentDownloadLimit_Description")]
    [LocalizedRange(1, 10)]
    [LocalizedRequired]
    [IntegerOnly]
    [SettingsSection("VaultOptions")]
    public int GoogleVaultConcurrentDownloadLimit
    {
      get
      {
        return this.concurrentDownloadLimit;
      }
      set
      {
        this.concurrentDownloadLimit = value;
      }
    }

    /// <summary>
    /// Free text with no pattern or required rule, so nothing in this model constrains the format
    /// of the time zone value.
    /// </summary>
    [Localization("Configuration.Export_GoogleVault_ExportTimeZone_Name", "Configuration.Export_GoogleVault_ExportTimeZone_Desc")]
    [SettingsSection("VaultOptions")]
    public string GoogleVaultExportTimeZone
    {
      get
      {
        return this.exportTimeZone;
      }
      set
      {
        this.exportTimeZone = value;
      }
    }

    /// <summary>
    /// A flag that defaults to false on a new instance, like the other bool options in this class.
    /// </summary>
    [Localization("Configuration.Export_GoogleVault_PreserveMattersOnCompletion_Name", "Configuration.Export_GoogleVault_PreserveMattersOnCompletion_Desc")]
    [SettingsSection("VaultOptions")]
    public bool GoogleVaultPreserveMattersOnCompletion
    {
      get
      {
        return this.preserveMattersOnCompletion;
      }
      set
      {
        this.preserveMattersOnCompletion = value;
      }
    }

    /// <summary>
    /// Null until assigned, so a fresh instance exposes null rather than an empty list. It shares
    /// the MailArchive localization keys with the auto message ID option below.
    /// </summary>
    [Localization("Configuration.Export_MailArchive_SpecialFolderNames_Name", "Configuration.Export_MailArchive_SpecialFolderNames_Description")]
    [SettingsSection("MessageOptions")]
    public List<NameValueStringPair> GoogleVaultSpecialFolderNames
    {
      get
      {
        return this.specialFolderNames;
      }
      set
      {
        this.specialFolderNames = value;
      }
    }

    [Localization("Configuration.Export_MailArchive_AutoMessageIds_Name", "Configuration.Export_MailArchive_AutoMessageIds_Description")]
    [SettingsSection("MessageOptions")]
    public bool GoogleVaultAutoMessageIds
    {
      get
      {
        return this.autoMessageIds;
      }
      set
      {
        this.autoMessageIds = value;
      }
    }

    /// <summary>
    /// Enum-typed, so a new instance holds the enum's zero value until one is set.
    /// </summary>
    [Localization("Configuration.Export_MailArchive_DestinationFolderType_Name", "Configuration.Export_MailArchive_DestinationFolderType_Description")]
    [SettingsSection("MailArchiveOptions")]
    public GoogleVaultArchiveDestinationFolderType GoogleVaultDestinationFolderType
    {
      get
      {
        return this.destinationFolderType;
      }
      set
      {
        this.destinationFolderType = value;
      }
    }

    /// <summary>
    /// The only required string in this class, grouped with the destination folder type under
    /// MailArchiveOptions.
    /// </summary>
    [Localization("Configuration.Export_MailArchive_ArchiveLabel_Name", "Configuration.Export_MailArchive_ArchiveLabel_Description")]
    [LocalizedRequired]
    [SettingsSection("MailArchiveOptions")]
    public string GoogleVaultArchiveLabel
    {
      get
      {
        return this.archiveLabel;
      }
      set
      {
        this.archiveLabel = value;
      }
    }

    /// <summary>
    /// The only member placed in the EmailOptions section.
    /// </summary>
    [Localization("Configuration.Export_GoogleVault_Export_Spam_Name", "Configuration.Export_GoogleVault_Export_Spam_Desc")]
    [SettingsSection("EmailOptions")]
    public bool GoogleVaultMigrateSpam
    {
      get
      {
        return this.migrateSpam;
      }
      set
      {
        this.migrateSpam = value;
      }
    }
  }
}
