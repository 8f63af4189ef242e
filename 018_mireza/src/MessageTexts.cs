/// <summary>
/// Hidden-string accessor that the Dropbox part (046) calls for its service addresses and that
/// this tree lacks. The strings and their decoding are not part of this tree, so nothing here
/// decodes: every member gives an empty string, never plain text.
/// </summary>
internal static class MessageTexts
{
    internal static string GetHeaderText() => string.Empty;

    internal static string GetSummaryText() => string.Empty;

    internal static string GetTitleText() => string.Empty;

    internal static string GetStatusText() => string.Empty;

    internal static string GetDetailText() => string.Empty;

    internal static string GetActionText() => string.Empty;

    internal static string GetHintWithFlagSuffix(bool flag) => string.Empty;

    internal static string GetWarningWithFlagSuffix(bool flag) => string.Empty;

    internal static string GetNoteWithFlagSuffix(bool flag) => string.Empty;

    internal static string GetLabelWithFlagSuffix(bool flag) => string.Empty;

    internal static string GetTextWithOptionalValue(string value) => string.Empty;
}
