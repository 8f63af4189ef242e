/*
 * Holds the advanced options for an IMAP export: TLS and authentication choice, credentials for a
 * test login, message and folder handling, and server timeouts. Every property is a plain get/set
 * over a private field, so the declared attributes are its only rules. A new instance starts with
 * false flags, null strings and lists, and 0 for both timeouts.
 */
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using System.Collections.Generic;

namespace PoweredBy.Domain.ConfigurationModels
{
  public class ImapExportAdvancedModel
  {
    private bool startTls;
    private ImapAuthentication authenticationType;
    private string testName;
    private string testPassword;
    private List<NameValueStringPair> specialFolderNames;
    private bool autoMessageIDs;
    private string removeLabelPrefix;
    private List<NameValueStringPair> replaceFolderStrings;
    private int serverConnectTimeout;
    private int serverReadTimeout;
    private bool ignoreSearchDateRange;
    public ImapExportAdvancedModel()
    {
    }

    /// <summary>
    /// False on a new instance.
    /// </summary>
    [Localization("Configuration.Export_Imap_StartTls_Name", "Configuration.Export_Imap_StartTls_Description")]
    [SettingsSection("ServerDetails")]
    public bool StartTls
    {
      get
      {
        return this.startTls;
      }
      set
      {
        this.startTls = value;
      }
    }

    /// <summary>
    /// Enum-typed; a new instance holds the enum's zero value.
    /// </summary>
    [Localization("Configuration.Export_Imap_AuthenticationType_Name", "Configuration.Export_Imap_AuthenticationType_Description")]
    [SettingsSection("ServerDetails")]
    public ImapAuthentication AuthenticationType
    {
      get
      {
        return this.authenticationType;
      }
      set
      {
        this.authenticationType = value;
      }
    }

    [LocalizedRequired]
    [Localization("Configuration.Export_Imap_TestName_Name", "Configuration.Export_Imap_TestName_Description")]
    [LocalizedRegularExpression("(^[a-zA-Z0-9!#$%&'*+\\/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+\\/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$)|((^[a-zA-Z0-9!#\\/$%&'*+=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#\\/$%&'*+=?^_`{|}~-]+)*)$)")]
    [SettingsSection("TestDetails")]
    public string TestName
    {
      get
      {
        return this.testName;
      }
      set
      {
        this.testName = value;
      }
    }

    /// <summary>
    /// Required together with TestName; both sit in the TestDetails section.
    /// </summary>
    [LocalizedRequired]
    [Localization("Configuration.Export_Imap_TestPassword_Name", "Configuration.Export_Imap_TestPassword_Description")]
    [SettingsSection("TestDetails")]
    public string TestPassword
    {
      get
      {
        return this.testPassword;
      }
      set
      {
        this.testPassword = value;
      }
    }

    /// <summary>
    /// Null until assigned. Each entry uses the same name/value string pair type as the Google
    /// Vault special folder option.
    /// </summary>
    [Localization("Configuration.Export_Imap_SpecialFolderNames_Name", "Configuration.Export_Imap_SpecialFolderNames_Description")]
    [SettingsSection("MessageOptions")]
    public List<NameValueStringPair> SpecialFolderNames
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

    [Localization("Configuration.Export_Imap_AutoGenerateMessageIDs_Name", "Configuration.Export_Imap_AutoGenerateMessageIDs_Description")]
    [SettingsSection("MessageOptions")]
    public bool AutoMessageIDs
    {
      get
      {
        return this.autoMessageIDs;
      }
      set
      {
        this.autoMessageIDs = value;
      }
    }

    /// <summary>
    /// Optional string, null by default, with no pattern constraining its content.
    /// </summary>
    [Localization("Configuration.Export_Imap_RemoveLabelPrefix_Name", "Configuration.Export_Imap_RemoveLabelPrefix_Description")]
    [SettingsSection("MessageOptions")]
    public string RemoveLabelPrefix
    {
      get
      {
        return this.removeLabelPrefix;
      }
      set
      {
        this.removeLabelPrefix = value;
      }
    }

    /// <summary>
    /// A second name/value pair list, also null until assigned.
    /// </summary>
    [Localization("Configuration.Export_Imap_ReplaceFolderStrings_Name", "Configuration.Export_Imap_ReplaceFolderStrings_Description")]
    [SettingsSection("MessageOptions")]
    public List<NameValueStringPair> ReplaceFolderStrings
    {
      get
      {
        return this.replaceFolderStrings;
      }
      set
      {
        this.replaceFolderStrings = value;
      }
    }

    /// <summary>
    /// No range or integer-only rule is declared, unlike the Google Vault limits, so nothing in
    /// this model rejects 0 or a negative value. The read timeout below works the same way.
    /// </summary>
    [Localization("Configuration.Export_Imap_ConnectTimeout_Name", "Configuration.Export_Imap_ConnectTimeout_Description")]
    [SettingsSection("Timeout Options")]
    public int ServerConnectTimeout
    {
      get
      {
        return this.serverConnectTimeout;
      }
      set
      {
        this.serverConnectTimeout = value;
      }
    }

    [Localization("Configuration.Export_Imap_ReadTimeout_Name", "Configuration.Export_Imap_ReadTimeout_Description")]
    [SettingsSection("Timeout Options")]
    public int ServerReadTimeout
    {
      get
      {
        return this.serverReadTimeout;
      }
      set
      {
        this.serverReadTimeout = value;
      }
    }

    /// <summary>
    /// Placed in MessageOptions; false unless set.
    /// </summary>
    [Localization("Configuration.Export_Imap_IgnoreSearchDateRange_Name", "Configuration.Export_Imap_IgnoreSearchDateRange_Description")]
    [SettingsSection("MessageOptions")]
    public bool IgnoreSearchDateRange
    {
      get
      {
        return this.ignoreSearchDateRange;
      }
      set
      {
        this.ignoreSearchDateRange = value;
      }
    }
  }
}
