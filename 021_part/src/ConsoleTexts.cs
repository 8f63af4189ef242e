// Texts of the desktop console that its forms name through these classes.

namespace ZenroVo.Properties
{
    /// <summary>
    /// Texts of the advanced settings page (MigrationSettings4) and its error caption.
    /// </summary>
    internal static class Resources
    {
        public const string ErrorCaption = "ZenroVo - Error";
        public const string AdvancedSettings_InvalidFileFilter = "The file filter \"{0}\" is not valid.";
        public const string AdvancedSettings_InvalidExcludedAttachmentExtensions = "The excluded attachment extension \"{0}\" is not valid.";
        public const string AdvancedSettings_DateMustBeLaterThan1970 = "The date must be later than 1 January 1970.";
        public const string AdvancedSettings_ModifiedMessages = "Modified Messages";
        public const string Warning = "Warning";
        public const string GroupWiseServerSettings_GroupwiseUserName_ValidationError = "Give the GroupWise user name without a domain (no \\).";
        public const string GroupWiseForm_InvalidPortNumber = "The port number {0} is not valid: give a number from 1 to 65535.";
    }
}

/// <summary>
/// Texts of the script runner (ScriptRunnerForm).
/// </summary>
internal static class CMStrings
{
    public const string PowerShellFormMessageExecutionFailed = "The script failed: {0}";
    public const string PrefixError = "Error: ";
    public const string MessageExceptionRunningPowerShell = "An error occurred while running the script:{0}{1}";
    public const string TitleException = "ZenroVo - Error";
    public const string MigrationScriptReplacementVariablesFormTitle = "Migration Script Replacement Variables";
}

/// <summary>
/// Texts of the GroupWise settings checks and the message viewer.
/// </summary>
internal static class IndieGwmStrings
{
    public const string CaptionError = "Error";
    public const string EmailAddressInvalid = "The e-mail address is not valid.";
    public const string InvalidInput = "Invalid Input";
}

/// <summary>
/// The console's strings of the current language (settings checks and connection tests).
/// </summary>
internal static class Languages
{
    public static ConsoleStrings CurrentStrings { get; } = new ConsoleStrings();

    internal sealed class ConsoleStrings
    {
        public string ImapExportErrorGeneral => "The IMAP connection test failed.{0}{1}";
        public string SettingInvalidPageSizeMessage => "The page size must be between 1 and 999.";
        public string SettingSharePointInvalidRequestSizeMessage => "The request size must be between 100 and 5000.";
    }
}

/// <summary>
/// Helpers of the console's message boxes.
/// </summary>
internal static class Utility
{
    /// <summary>The caption of the console's message boxes: the product name.</summary>
    public static string GetMessageBoxCaption() => Constants.BRAND_PRODUCT_NAME;
}

/// <summary>
/// Product name and checks' texts of the settings pages.
/// </summary>
internal static class Constants
{
    public const string BRAND_PRODUCT_NAME = "ZenroVo";
    public const string ERROR_MSG_INVALID_EMAIL = "The e-mail address is not valid.";
}

/// <summary>
/// Texts of the settings checks and the message viewer.
/// </summary>
internal static class Messages
{
    public const string BatchCountTooHigh = "The batch count {0} is too high: the largest allowed is 100.";
    public const string CannotSaveCsv = "The CSV file could not be saved: {0}";
}

/// <summary>
/// Settings of the product edition: the default prefix of the common calendar UID.
/// </summary>
internal static class CorporateSettings
{
    internal static class Localization
    {
        public const string DefaultCommonUidPrefix = "CTSCALID";
    }
}

/// <summary>
/// Formatting of the console's message texts.
/// </summary>
internal static class ConsoleTextExtensions
{
    public static string FormatWith(this string format, params object[] values) => string.Format(format, values);
}
