using System.ComponentModel.DataAnnotations;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;
using FluentValidation;
using mireza.Common;
using mireza.Migration.Core;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

/// <summary>
/// Advanced IMAP export options. SettingsSection groups them as server, test, message and timeout
/// options. Nullable members mean "not set".
/// </summary>
public class ImapExportAdvanced
{
    /// <summary>
    /// Gets or sets a value indicating whether [start TLS].
    /// </summary>
    /// <value><c>true</c> if [start TLS]; otherwise, <c>false</c>.</value>
    [LocalizationAttribute( "Configuration.Export_Imap_StartTls_Name", "Configuration.Export_Imap_StartTls_Description" )]
    [ConfigurationMap( "ImapSSL" )]
    [SettingsSection( "ServerDetails" )]
    public bool? StartTls { get; set; }

    /// <summary>
    /// Gets or sets the type of the authentication.
    /// </summary>
    /// <value>The type of the authentication.</value>
    [LocalizationAttribute( "Configuration.Export_Imap_AuthenticationType_Name", "Configuration.Export_Imap_AuthenticationType_Description" )]
    [ConfigurationMap( "ImapAuthentication" )]
    [SettingsSection( "ServerDetails" )]
    public ImapAuthentication? AuthenticationType { get; set; }

    /// <summary>
    /// Gets or sets the name of the test.
    /// </summary>
    /// <value>The name of the test.</value>
    [LocalizationAttribute( "Configuration.Export_Imap_TestName_Name", "Configuration.Export_Imap_TestName_Description" )]
    [ConfigurationMap( "ImapTestName" )]
    [SettingsSection( "TestDetails" )]
    public string? TestName { get; set; }

    /// <summary>
    /// Gets or sets the test password.
    /// </summary>
    /// <value>The test password.</value>
    [LocalizationAttribute( "Configuration.Export_Imap_TestPassword_Name", "Configuration.Export_Imap_TestPassword_Description" )]
    [ConfigurationMap( "ImapTestPassword" )]
    [SettingsSection( "TestDetails" )]
    public string? TestPassword { get; set; }

    /// <summary>
    /// Gets or sets the special folder names.
    /// </summary>
    /// <value>The special folder names.</value>
    [LocalizationAttribute( "Configuration.Export_Imap_SpecialFolderNames_Name", "Configuration.Export_Imap_SpecialFolderNames_Description" )]
    [ConfigurationMap( "ImapSpecialFolderNames" )]
    [SettingsSection( "MessageOptions" )]
    public List<string>? SpecialFolderNames { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [automatic message i ds].
    /// </summary>
    /// <value><c>true</c> if [automatic message i ds]; otherwise, <c>false</c>.</value>
    [LocalizationAttribute( "Configuration.Export_Imap_AutoGenerateMessageIDs_Name", "Configuration.Export_Imap_AutoGenerateMessageIDs_Description" )]
    [ConfigurationMap( "ImapAutoMessageIds" )]
    [SettingsSection( "MessageOptions" )]
    public bool? AutoMessageIDs { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [ignore search date range].
    /// </summary>
    /// <value><c>true</c> if [ignore search date range]; otherwise, <c>false</c>.</value>
    [LocalizationAttribute( "Configuration.Export_Imap_IgnoreSearchDateRange_Name", "Configuration.Export_Imap_IgnoreSearchDateRange_Description" )]
    [ConfigurationMap( "ImapIgnoreSearchDateRange" )]
    [SettingsSection( "MessageOptions" )]
    public bool? IgnoreSearchDateRange { get; set; }

    /// <summary>
    /// Gets or sets the remove label prefix.
    /// </summary>
    /// <value>The remove label prefix.</value>
    [LocalizationAttribute( "Configuration.Export_Imap_RemoveLabelPrefix_Name", "Configuration.Export_Imap_RemoveLabelPrefix_Description" )]
    [ConfigurationMap( "ImapRemovePrefix" )]
    [SettingsSection( "MessageOptions" )]
    public string? RemoveLabelPrefix { get; set; }

    /// <summary>
    /// Gets or sets the replace folder strings.
    /// </summary>
    /// <value>The replace folder strings.</value>
    [LocalizationAttribute( "Configuration.Export_Imap_ReplaceFolderStrings_Name", "Configuration.Export_Imap_ReplaceFolderStrings_Description" )]
    [ConfigurationMap( "ImapReplacementStrings" )]
    [SettingsSection( "MessageOptions" )]
    public List<NameValueStringPair>? ReplaceFolderStrings { get; set; }

    /// <summary>
    /// Gets or sets the server connect timeout.
    /// </summary>
    /// <value>The server connect timeout.</value>
    [LocalizationAttribute( "Configuration.Export_Imap_ConnectTimeout_Name", "Configuration.Export_Imap_ConnectTimeout_Description" )]
    [ConfigurationMap( "ImapServerConnectTimeout" )]
    [SettingsSection( "TimeoutOptions" )]
    public int? ServerConnectTimeout { get; set; }

    /// <summary>
    /// Gets or sets the server read timeout.
    /// </summary>
    /// <value>The server read timeout.</value>
    [LocalizationAttribute( "Configuration.Export_Imap_ReadTimeout_Name", "Configuration.Export_Imap_ReadTimeout_Description" )]
    [ConfigurationMap( "ImapServerReadTimeout" )]
    [SettingsSection( "TimeoutOptions" )]
    public int? ServerReadTimeout { get; set; }


}

/// <summary>
/// Test credentials are optional. Each rule runs only when its value is non-empty, so null or ""
/// always passes.
/// </summary>
public class ImapExportAdvancedValidator : AbstractValidator<ImapExportAdvanced>
{
    public ImapExportAdvancedValidator()
    {
        RuleFor( x => x.TestName )
            .NotEmpty().WithMessage( "Value cannot be empty." )
            .When( x => !string.IsNullOrEmpty( x.TestName ) );

        // Accepts only printable ASCII, space (0x20) through tilde (0x7E). For example,
        // "user\\dom" passes, while a tab, a newline or "é" fails.
        RuleFor( x => x.TestName )
            .Matches(@"^[\\\x20-\x7E]+$").WithMessage("Only ASCII characters/symbols are accepted")
            .When( x => !string.IsNullOrEmpty( x.TestName ) );

        // This rule runs only when the password is already non-empty. Any non-empty password
        // passes, with no character limit.
        RuleFor( x => x.TestPassword )
            .NotEmpty().WithMessage( "Value cannot be empty." )
            .When( x => !string.IsNullOrEmpty( x.TestPassword ) );
    }
}
