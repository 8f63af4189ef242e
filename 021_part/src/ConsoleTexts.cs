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
