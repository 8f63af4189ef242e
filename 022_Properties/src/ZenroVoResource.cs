using System.Configuration;

/// <summary>
/// Fixed texts of the console and the two web addresses it opens (help) and asks (latest version).
/// The addresses come from the console's configuration file (appSettings keys ZenroVoHelpUrl and
/// ZenroVoLatestVersionUrl); without them the help link does not open and the update check reports
/// that it cannot determine the version.
/// </summary>
internal static class ZenroVoResource
{
    internal static string ZenroVoHelpUrl => ConfigurationManager.AppSettings["ZenroVoHelpUrl"] ?? string.Empty;

    internal static string ZenroVoLatestVersionUrl => ConfigurationManager.AppSettings["ZenroVoLatestVersionUrl"] ?? string.Empty;

    internal const string ZenroVoRestartSlaveActionText = "Restart";

    internal const string ZenroVoDownloadSlaveLogsActionText = "Download logs";

    internal const string ZenroVoMessages_AllWorkersAreUpdated = "All workers already run the current version.";
}
