namespace mireza.Migration.Notes;

/// <summary>
/// Settings of the Notes mail import: the extension added to the name of an attachment that is
/// replaced by an empty file because it is larger than the allowed message size.
/// </summary>
internal static class ConfigurationSetup
{
    internal const string TRUNCATED_FILE_EXTENSION = ".truncated";
}
