/*
 * Holds the options a user can adjust for a migration run: Exchange message handling, PowerShell
 * scripts run at set points, calendar timezone defaults, public folder nesting,
 * OneDrive/SharePoint uploads and Office 365 group creation. Each option is a plain property over
 * a private field. The component-model attributes on each property drive how a property grid
 * groups, labels, describes, converts and edits it, while the field initializers supply the values
 * a new instance starts with. Most setters store whatever they are given. Three setters (maximum
 * file size, group timeout check and Graph page size) check a range first, and on failure they
 * show an error dialog and keep the old value instead of throwing.
 */
using mireza.Common;
using mireza.Common.UI;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

/// <summary>
/// A new instance takes its starting values from the field initializers below, not from the
/// DefaultValue attributes. A property grid reads those attributes only to decide whether a value
/// counts as changed and what Reset restores.
/// </summary>
internal sealed class MigrationSettings
{
  private bool stripReceivedHeaders;
  private bool useChunkedWebRequests;
  /// <summary>
  /// This field has no initializer, so it starts at the enum member whose underlying value is zero.
  /// </summary>
  private RecoverableItemsDestination recoverableItemsDestination;
  /// <summary>
  /// This field has no initializer, so it starts at the enum member whose underlying value is zero,
  /// whatever DefaultValue the property declares.
  /// </summary>
  private SimpleRunCondition runPowershellFinalize;
  private bool sharePointEducationLicense;
  /// <summary>
  /// This field has no initializer and starts at the zero-valued member of
  /// SharePointTeamSiteSubPath.
  /// </summary>
  private SharePointTeamSiteSubPath sharePointTeamSiteSubPath;
  /// <summary>
  /// 16106127360 is 15 × 1024³ bytes, i.e. 15 GiB. The SharePointMaxFileSize setter and its
  /// DefaultValue repeat the same literal as the cap, so changing the limit means changing all
  /// three.
  /// </summary>
  private long sharePointMaxFileSize = 16106127360L;
  /// <summary>
  /// 999 is both the starting page size and the largest value the MicrosoftGraphPageSize setter
  /// accepts.
  /// </summary>
  private int microsoftGraphPageSize = 999;
  /// <summary>
  /// Starts at 300000, which is above the 180000 floor enforced by the Office365GroupTimeoutCheck
  /// setter, so a new instance always passes that check.
  /// </summary>
  private int office365GroupTimeoutCheck = 300000;
  /// <summary>
  /// 20971520 is 20 × 1024 × 1024 bytes, i.e. 20 MiB. Its setter has no range check, so zero or
  /// negative values are stored as given.
  /// </summary>
  private int maxMessageSize = 20971520;
  /// <summary>
  /// Two name/value pairs exist by default. The getter hands out this same list object, so an
  /// editor that adds or removes pairs changes these settings directly.
  /// </summary>
  private List<NameValueStringPair> powershellVariables = new List<NameValueStringPair>
  {
    new NameValueStringPair()
    {
      // Names and values are filled from encoded string lookups, which run each time an instance
      // is constructed.
      Name = StringDecoder.alt(-1608988229),
      Value = StringDecoder.alt(-1608988272)
    },
    new NameValueStringPair()
    {
      Name = StringDecoder.alt(-1608988258),
      Value = StringDecoder.alt(-1608988274)
    }
  };
  /// <summary>
  /// The Init and Before scripts start under the Allways condition.
  /// </summary>
  private SimpleRunCondition runPowershellInit = SimpleRunCondition.Allways;
  /// <summary>
  /// Filled from an encoded lookup at construction. The grid's default comparison uses the literal
  /// in the property's DefaultValue attribute instead.
  /// </summary>
  private string powershellInitScript = StringDecoder.alt(-1608988323);
  private SimpleRunCondition runPowershellBefore = SimpleRunCondition.Allways;
  private string powershellBeforeScript = StringDecoder.alt(-1608987036);
  /// <summary>
  /// The After condition uses RunCondition, a separate enum from the SimpleRunCondition used by the
  /// Init, Before and Finalize settings.
  /// </summary>
  private RunCondition runPowershellAfter = RunCondition.Allways;
  /// <summary>
  /// The only script field that starts as a plain empty string.
  /// </summary>
  private string powershellAfterScript = string.Empty;
  private string powershellFinalizeScript = StringDecoder.alt(-1608989901);
  private bool useCalendarTimezone = true;
  /// <summary>
  /// Casts the integer 1 to pick a member of the Exchange library's StandardTimeZone enum. The
  /// property's DefaultValue uses the same cast.
  /// </summary>
  private StandardTimeZone exchange2007TimeZone = (StandardTimeZone) 1;
  private string exchange2010TimeZone = StringDecoder.alt(-1608986869);
  /// <summary>
  /// Nesting is on by default. The folder name in the next field is kept whether or not nesting is
  /// enabled.
  /// </summary>
  private bool nestPublic = true;
  private string nestedPublicName = StringDecoder.alt(-1608989969);
  private bool truncateFolder = true;
  private bool preserveFileDates = true;
  private bool provisionOneDriveSite = true;
  /// <summary>
  /// Starts at 180000. Unlike the group timeout, its setter accepts any int.
  /// </summary>
  private int provisionSitesTimeoutCheck = 180000;
  /// <summary>
  /// Both URLs start empty. Their properties have no DefaultValue attribute, so a grid has no value
  /// to reset them to.
  /// </summary>
  private string teamSiteUrl = string.Empty;
  private string mySitesUrl = string.Empty;
  private bool ignoreSyncLimits = true;
  private bool createOffice365Group = true;
  /// <summary>
  /// Both library names are filled from the same encoded lookup, so they start equal but are set
  /// independently afterwards.
  /// </summary>
  private string office365GroupDocumentLibraryName = StringDecoder.alt(-1609008199);
  private string defaultDocumentLibraryName = StringDecoder.alt(-1609008199);

  [Description("The maximum message size, in bytes, that will be migrated")]
  [DefaultValue(20971520)]
  [DisplayName("Max Message Size")]
  [Category("Message Options")]
  public int ExchangeWsMaxMessageSize
  {
    // Stores any int without checks, including zero or negative values.
    set
    {
      this.maxMessageSize = value;
    }
    get
    {
      return this.maxMessageSize;
    }
  }

  [DisplayName("Strip Received Headers")]
  [Description("Strip any 'Received' headers and add a single 'Received' header with a value the same as the 'Date' header")]
  [Category("Message Options")]
  [DefaultValue(false)]
  public bool ExchangeWsStripReceivedHeaders
  {
    set
    {
      this.stripReceivedHeaders = value;
    }
    get
    {
      return this.stripReceivedHeaders;
    }
  }

  [Category("Message Options")]
  [DisplayName("Use Chunked HTTP Web Requests")]
  [DefaultValue(false)]
  [Description("When creating Mail items in Exchange, use HTTP web request chunking to increase performance. Warning, some hosted Exchange environments do not support this method of communication.")]
  public bool ExchangeUseChunkedWebRequests
  {
    set
    {
      this.useChunkedWebRequests = value;
    }
    get
    {
      return this.useChunkedWebRequests;
    }
  }

  [DefaultValue(RecoverableItemsDestination.RecoverableItems)]
  [DisplayName("Recoverable Items Destination")]
  [Category("Message Options")]
  [Description("When migrating items from the recoverable items folders, choose whether to place them in Recoverable Items or in the Mailbox")]
  public RecoverableItemsDestination ExchangeWsRecoverableItemsDestination
  {
    set
    {
      this.recoverableItemsDestination = value;
    }
    get
    {
      return this.recoverableItemsDestination;
    }
  }

  /// <summary>
  /// StringListTypeConverter controls how the list shows as text in the grid row. The Editor
  /// attribute opens a custom name/value form to edit the list itself.
  /// </summary>
  [TypeConverter(typeof (StringListTypeConverter))]
  [DisplayName("PowerShell Variables")]
  [Description("The collection of user-defined substitution variables that can be used in PowerShell scripts.")]
  [Category("PowerShell")]
  [Editor(typeof (PropertyEditor<NameValuePairListProperty, CustomNameValuePairForm, List<NameValueStringPair>>), typeof (UITypeEditor))]
  public List<NameValueStringPair> PowershellVariables
  {
    set
    {
      // Replaces the list reference without a null check, so after assigning null the getter
      // returns null.
      this.powershellVariables = value;
    }
    get
    {
      return this.powershellVariables;
    }
  }

  [DefaultValue(SimpleRunCondition.Allways)]
  [Description("Choose whether to run the PowerShell initialisation script. This script will be run once only per migration (not once per user)")]
  [Category("PowerShell")]
  [TypeConverter(typeof (CommonEnumConverter))]
  [DisplayName("Run PowerShell Init Script")]
  public SimpleRunCondition RunPowershellInit
  {
    set
    {
      this.runPowershellInit = value;
    }
    get
    {
      return this.runPowershellInit;
    }
  }

  /// <summary>
  /// The attribute's default script sets ErrorActionPreference to Stop and opens a remote Exchange
  /// session with Basic authentication, built from the bracketed URL and admin tokens. It then
  /// imports the session and returns either a success text or the exception message.
  /// </summary>
  [Editor(typeof (PropertyEditor<StringProperty, CustomStringForm, string>), typeof (UITypeEditor))]
  [DisplayName("PowerShell Init Script")]
  [Category("PowerShell")]
  [DefaultValue("# Set this so that errors are thrown from Cmdlets\r\n$ErrorActionPreference = 'Stop'\r\n# Open the connection\r\ntry\r\n{\r\n$sesh = New-PSSession -ConfigurationName Microsoft.Exchange -ConnectionUri [!ps-url] -credential (New-object -TypeName System.Management.Automation.PSCredential -argumentlist '[!admin-email]',(ConvertTo-SecureString '[!admin-password]' -AsPlainText -Force)) -Authentication Basic -AllowRedirection\r\n# Import the session\r\n$imp = Import-PSSession -Session $sesh -AllowClobber\r\nreturn 'exchange powershell session established'\r\n}\r\ncatch\r\n{\r\nreturn $_.Exception.Message\r\n}")]
  [Description("The PowerShell script that will be ran once at the start of a migration.")]
  [TypeConverter(typeof (StringTypeConverter))]
  public string PowershellInitScript
  {
    set
    {
      this.powershellInitScript = value;
    }
    get
    {
      return this.powershellInitScript;
    }
  }

  [Description("Choose whether to run the PowerShell before script. This script will be run at the start of every user migration.")]
  [DefaultValue(SimpleRunCondition.Allways)]
  [TypeConverter(typeof (CommonEnumConverter))]
  [DisplayName("Run PowerShell Before Script")]
  [Category("PowerShell")]
  public SimpleRunCondition RunPowershellBefore
  {
    set
    {
      this.runPowershellBefore = value;
    }
    get
    {
      return this.runPowershellBefore;
    }
  }

  /// <summary>
  /// The attribute's default script uses the import name as the address when it parses as a
  /// MailAddress equal to itself. Otherwise it builds one with the admin domain, so an import name
  /// of sales becomes sales@[!admin-domain]. If Get-User fails, it creates the mailbox, adds -Room
  /// for the Resource user type, and then waits 30 seconds.
  /// </summary>
  [Category("PowerShell")]
  [TypeConverter(typeof (StringTypeConverter))]
  [DefaultValue("# Set this so that errors are thrown from Cmdlets\r\n$ErrorActionPreference = 'Stop'\r\n\r\n#Check if import name is an email address\r\nFunction EmailAddress($email) \r\n{\r\n      if(($email -as [System.Net.Mail.MailAddress]).Address -eq $email -and $email -ne $null){\r\n          return $email \r\n      } else {\r\n          return '[!user-importname]@[!admin-domain]'\r\n      }\r\n}\r\n$emailAddress = EmailAddress '[!user-importname]'\r\n\r\n# Check if a user exists\r\nFunction UserExists() {\r\n    trap {\r\n        return $false\r\n    }\r\n    Get-User -Identity $emailAddress\r\n    return $true;\r\n}\r\n\r\n# Create a user if it doesn't exist\r\nFunction CreateUser() {\r\n    $ret = UserExists\r\n    if ($ret -eq $false) {\r\n        if ('[!user-type]' -eq 'Resource') {\r\n            New-Mailbox -Name '[!user-givenname] [!user-familyname]' -FirstName '[!user-givenname]' -LastName '[!user-familyname]' -MicrosoftOnlineServicesID $emailAddress -Password (ConvertTo-SecureString -string '[!user-password]' -AsPlainText -Force) -Room\r\n        } else {\r\n            New-Mailbox -Name '[!user-givenname] [!user-familyname]' -FirstName '[!user-givenname]' -LastName '[!user-familyname]' -MicrosoftOnlineServicesID $emailAddress -Password (ConvertTo-SecureString -string '[!user-password]' -AsPlainText -Force)\r\n        }\r\n        # Allow some time for the account to become active\r\n        Start-Sleep -s 30\r\n    }\r\n}\r\n\r\nCreateUser\r\n")]
  [DisplayName("PowerShell Before Script")]
  [Description("The PowerShell script that will be ran at the beginning of every user migration.")]
  [Editor(typeof (PropertyEditor<StringProperty, CustomStringForm, string>), typeof (UITypeEditor))]
  public string PowershellBeforeScript
  {
    set
    {
      this.powershellBeforeScript = value;
    }
    get
    {
      return this.powershellBeforeScript;
    }
  }

  /// <summary>
  /// This is the only run setting typed as RunCondition rather than SimpleRunCondition.
  /// </summary>
  [DisplayName("Run PowerShell After Script")]
  [DefaultValue(RunCondition.Allways)]
  [Category("PowerShell")]
  [TypeConverter(typeof (CommonEnumConverter))]
  [Description("Choose whether to run the PowerShell before script. This script will be run at the end of every user migration.")]
  public RunCondition RunPowershellAfter
  {
    set
    {
      this.runPowershellAfter = value;
    }
    get
    {
      return this.runPowershellAfter;
    }
  }

  [DisplayName("PowerShell After Script")]
  [Description("The PowerShell script that will be ran at the end of every user migration.")]
  [DefaultValue("")]
  [Category("PowerShell")]
  [Editor(typeof (PropertyEditor<StringProperty, CustomStringForm, string>), typeof (UITypeEditor))]
  [TypeConverter(typeof (StringTypeConverter))]
  public string PowershellAfterScript
  {
    set
    {
      this.powershellAfterScript = value;
    }
    get
    {
      return this.powershellAfterScript;
    }
  }

  [Category("PowerShell")]
  [Description("Choose whether to run the PowerShell before script. This script will be run when all migrations have completed.")]
  [DefaultValue(SimpleRunCondition.Never)]
  [DisplayName("Run PowerShell Finalize Script")]
  [TypeConverter(typeof (CommonEnumConverter))]
  public SimpleRunCondition RunPowershellFinalize
  {
    set
    {
      this.runPowershellFinalize = value;
    }
    get
    {
      return this.runPowershellFinalize;
    }
  }

  /// <summary>
  /// The attribute's default script removes every open PowerShell session and returns the exception
  /// message if that fails.
  /// </summary>
  [DisplayName("PowerShell Finalize Script")]
  [Description("The PowerShell script that will be ran when all migrations have been completed.")]
  [Category("PowerShell")]
  [DefaultValue("try\r\n{\r\nGet-PSSession | Remove-PSSession\r\n}\r\ncatch\r\n{\r\nreturn $_.Exception.Message\r\n}")]
  [TypeConverter(typeof (StringTypeConverter))]
  [Editor(typeof (PropertyEditor<StringProperty, CustomStringForm, string>), typeof (UITypeEditor))]
  public string PowershellFinalizeScript
  {
    set
    {
      this.powershellFinalizeScript = value;
    }
    get
    {
      return this.powershellFinalizeScript;
    }
  }

  [Description("When an appointment contains no timezone, use the calendar timezone from the destination calendar. If this is set to false, the default timezone described below will be used when no timezone information is present.")]
  [DefaultValue(true)]
  [DisplayName("Use Destination Calendar Timezone")]
  [Category("Calendar Timezone")]
  public bool ExchangeWsUseCalendarTimezone
  {
    set
    {
      this.useCalendarTimezone = value;
    }
    get
    {
      return this.useCalendarTimezone;
    }
  }

  /// <summary>
  /// CommonEnumConverter supplies the grid's display text for the library enum values.
  /// </summary>
  [Category("Calendar Timezone")]
  [Description("The default timezone to use with appointments when migrating to Exchange 2007 when the timezone is not identified by other means.")]
  [DefaultValue((StandardTimeZone) 1)]
  [DisplayName("Exchange 2007 Calendar Timezone")]
  [TypeConverter(typeof (CommonEnumConverter))]
  public StandardTimeZone Exchange2007WsTimeZone
  {
    set
    {
      this.exchange2007TimeZone = value;
    }
    get
    {
      return this.exchange2007TimeZone;
    }
  }

  /// <summary>
  /// Holds a timezone id as a string. TimezoneStringConverterExchangeWs provides the grid's
  /// conversion for it.
  /// </summary>
  [DefaultValue("GMT Standard Time")]
  [Category("Calendar Timezone")]
  [DisplayName("Exchange 2010/Office 365 Calendar Timezone")]
  [Description("The default timezone to use with appointments when migrating to Exchange 2010/Office 365 when the timezone is not identified by other means.")]
  [TypeConverter(typeof (TimezoneStringConverterExchangeWs))]
  public string Exchange2010WsTimeZone
  {
    set
    {
      this.exchange2010TimeZone = value;
    }
    get
    {
      return this.exchange2010TimeZone;
    }
  }

  [Description("Nest Public Folders under a specific top-level Public Folder.")]
  [DisplayName("Nest Public Folders")]
  [DefaultValue(true)]
  [Category("Public Folder Options")]
  public bool ExchangeWsNestPublic
  {
    set
    {
      this.nestPublic = value;
    }
    get
    {
      return this.nestPublic;
    }
  }

  [DisplayName("Nested Public Folder Name")]
  [Category("Public Folder Options")]
  [DefaultValue("Top Level Folder")]
  [Description("The name of the top-level Public Folder under which other Public Folders will be nested if 'Nest Public Folders' is true.")]
  public string ExchangeWsNestedPublicName
  {
    // The setter does not check ExchangeWsNestPublic, so the name is stored even while nesting is
    // off.
    set
    {
      this.nestedPublicName = value;
    }
    get
    {
      return this.nestedPublicName;
    }
  }

  [Description("The maximum size of the files to be uploaded.")]
  [DisplayName("Maximum File Size")]
  [Category("OneDrive for Business/SharePoint")]
  [DefaultValue(16106127360L)]
  public long SharePointMaxFileSize
  {
    set
    {
      // Accepts 1 through 16106127360 inclusive. For example, 10737418240 (10 GiB) is stored,
      // while 0, -1 or 16106127361 leave the previous size in place.
      if (value > 0L && value <= 16106127360L)
      {
        this.sharePointMaxFileSize = value;
      }
      else
      {
        // Zero gets its own message. Any other rejected value, including negatives, gets a
        // formatted message with the 15 GiB cap passed as the format argument. No exception is
        // raised.
        MessageBoxEx.Show(value == 0L ? StringDecoder.alt(-1608990062) : string.Format(StringDecoder.alt(-1608990010), 16106127360L), StringDecoder.alt(-1609027528), MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    }
    get
    {
      return this.sharePointMaxFileSize;
    }
  }

  [Category("OneDrive for Business/SharePoint")]
  [Description("Attempt to truncate folders and files to fall within the 260 characters limit.")]
  [DisplayName("Truncate Folders and Files")]
  [DefaultValue(true)]
  public bool SharePointTruncateFolder
  {
    set
    {
      // Stored as given. The 260-character limit named in the description is not applied here.
      this.truncateFolder = value;
    }
    get
    {
      return this.truncateFolder;
    }
  }

  [DisplayName("Preserve File Created and Modified Dates")]
  [Description("Preserve the Original File Created and Modified Dates.")]
  [DefaultValue(true)]
  [Category("OneDrive for Business/SharePoint")]
  public bool SharePointPreserveFileCreatedModifiedDates
  {
    set
    {
      this.preserveFileDates = value;
    }
    get
    {
      return this.preserveFileDates;
    }
  }

  [Category("OneDrive for Business/SharePoint")]
  [DisplayName("Provision Sites")]
  [DefaultValue(true)]
  [Description("Provision any Sites that do not exist.")]
  public bool SharePointProvisionOneDriveSite
  {
    set
    {
      this.provisionOneDriveSite = value;
    }
    get
    {
      return this.provisionOneDriveSite;
    }
  }

  [Description("The maximum period of time used to check if a OneDrive site has been provisioned.")]
  [DefaultValue(180000)]
  [DisplayName("Provision Sites Timeout Check")]
  [Category("OneDrive for Business/SharePoint")]
  public int SharePointProvisionSitesTimeoutCheck
  {
    set
    {
      // Stored as given, with no range check, unlike Office365GroupTimeoutCheck.
      this.provisionSitesTimeoutCheck = value;
    }
    get
    {
      return this.provisionSitesTimeoutCheck;
    }
  }

  [Description("Educational users do not automatically propagate into SharePoint online like users in Business/Enterprise plans.")]
  [DisplayName("SharePoint Education License")]
  [DefaultValue(false)]
  [Category("OneDrive for Business/SharePoint")]
  public bool SharePointEducationLicense
  {
    set
    {
      // A plain flag with no coupling to the other SharePoint settings in this class.
      this.sharePointEducationLicense = value;
    }
    get
    {
      return this.sharePointEducationLicense;
    }
  }

  /// <summary>
  /// No DefaultValue attribute, so the grid has no default to compare the URL against.
  /// </summary>
  [DisplayName("Team Sites Url")]
  [Description("The Url for Team Sites to be created.eg https://tenant.sharepoint.com")]
  [Category("OneDrive for Business/SharePoint")]
  public string SharePointTeamSiteUrl
  {
    set
    {
      // The URL is stored as given, with no format check or trailing-slash handling.
      this.teamSiteUrl = value;
    }
    get
    {
      return this.teamSiteUrl;
    }
  }

  [Description("My Sites Url for OneDrive users, the following setting is only available when 'Hybrid' is set to 'True'")]
  [Category("OneDrive for Business/SharePoint")]
  [DisplayName("My Sites Url")]
  public string SharePointMySitesUrl
  {
    set
    {
      // The setter does not check any Hybrid setting, so the URL is stored regardless.
      this.mySitesUrl = value;
    }
    get
    {
      return this.mySitesUrl;
    }
  }

  [DisplayName("Teams/Sites Directory")]
  [TypeConverter(typeof (CommonEnumConverter))]
  [Description("Directory for sites to be created in eg https://tenant.sharepoint.com/Teams or https://tenant.sharepoint.com/Sites")]
  [Category("OneDrive for Business/SharePoint")]
  [DefaultValue(SharePointTeamSiteSubPath.Teams)]
  public SharePointTeamSiteSubPath SharePointTeamSiteSubPath
  {
    set
    {
      // Any enum value is stored, including the zero-valued member the field starts with.
      this.sharePointTeamSiteSubPath = value;
    }
    get
    {
      return this.sharePointTeamSiteSubPath;
    }
  }

  [DisplayName("Ignore List Sync Limits")]
  [DefaultValue(true)]
  [Description("Ignore list sync limit - SharePoint library (5,000 items)/OneDrive for Business (20,000 items). (see documentation). ")]
  [Category("OneDrive for Business/SharePoint")]
  public bool SharePointIgnoreSyncLimits
  {
    set
    {
      // Stored as given, with no check against the item counts named in the description.
      this.ignoreSyncLimits = value;
    }
    get
    {
      return this.ignoreSyncLimits;
    }
  }

  [Category("Office 365 Groups")]
  [Description("Create Office 365 Group if it does not exist.")]
  [DefaultValue(true)]
  [DisplayName("Create Office 365 Group")]
  public bool CreateOffice365Group
  {
    set
    {
      this.createOffice365Group = value;
    }
    get
    {
      return this.createOffice365Group;
    }
  }

  [Category("Office 365 Groups")]
  [DefaultValue(300000)]
  [Description("The maximum period of time used to check if a O365 Group has been created.")]
  [DisplayName("Provision Office 365 Group Timeout Check")]
  public int Office365GroupTimeoutCheck
  {
    set
    {
      // The check is strictly greater than 180000. For example, 180000 is rejected, 180001 is
      // stored, and the starting 300000 passes.
      if (value > 180000)
      {
        this.office365GroupTimeoutCheck = value;
      }
      else
      {
        // On rejection the dialog is shown and the old timeout stays, so a grid still shows the
        // previous value once the dialog closes.
        MessageBoxEx.Show(StringDecoder.alt(-1608990100), StringDecoder.alt(-1609027528), MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    }
    get
    {
      return this.office365GroupTimeoutCheck;
    }
  }

  [Category("Office 365 Groups")]
  [DisplayName("Maximum Results Per Request")]
  [Description("The maximum number of results to return for individual queries")]
  [DefaultValue(999)]
  public int MicrosoftGraphPageSize
  {
    set
    {
      // Only 1 through 999 are kept. For example, 500 is stored, while 0 or 1000 show the error
      // dialog and keep the current size.
      if (value > 0 && value <= 999)
      {
        this.microsoftGraphPageSize = value;
      }
      else
      {
        MessageBoxEx.Show(StringDecoder.alt(-1608986961), StringDecoder.alt(-1609027528), MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    }
    get
    {
      return this.microsoftGraphPageSize;
    }
  }

  [Category("Office 365 Groups")]
  [DisplayName("Channel Message Library Name")]
  [DefaultValue("Documents")]
  [Description("When migrating 'Microsoft Teams' and 'Export Channel Message Type' is set to 'Document' or 'Email and Document'. The channel conversation history document will be migrated to this library.")]
  public string Office365GroupDocumentLibraryName
  {
    set
    {
      // Set independently of SharePointDefaultDocumentLibraryName, even though both start from the
      // same lookup.
      this.office365GroupDocumentLibraryName = value;
    }
    get
    {
      return this.office365GroupDocumentLibraryName;
    }
  }

  [Category("Office 365 Groups")]
  [DefaultValue("Documents")]
  [Description("When migrating 'Microsoft Teams' or 'Microsoft Groups' and the source platform is not Office 365 or SharePoint On Premise. Documents will be migrated to this library.")]
  [DisplayName("Default Document Library Name")]
  public string SharePointDefaultDocumentLibraryName
  {
    set
    {
      // Stored as given. An empty or null name is not rejected here.
      this.defaultDocumentLibraryName = value;
    }
    get
    {
      return this.defaultDocumentLibraryName;
    }
  }
}
