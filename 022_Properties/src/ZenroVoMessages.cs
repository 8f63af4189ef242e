/// <summary>
/// Messages, tool tips and trace lines of the console's main window ({0}, {1}... take the values
/// the callers pass).
/// </summary>
internal static class ZenroVoMessages
{
    internal const string Error_CannotRestartSlaveServiceMessage = "Cannot restart the migration service on {0}: {1}";
    internal const string Error_FailedToCheckOnlineUpdates = "Failed to check for online updates: {0}";

    internal const string SlaveStatusToolTip_Idle = "Idle: the worker runs no migration.";
    internal const string SlaveStatusToolTip_MigratingData = "Migrating data.";
    internal const string SlaveStatusToolTip_NotResponding = "Not responding: the worker sent no status lately.";
    internal const string SlaveStatusToolTip_Updating = "Updating to a new version.";

    internal const string Trace_StartedLoadSlaveListFromAPI = "Started loading the worker list.";
    internal const string Trace_CompletedLoadSlaveListFromAPI = "Completed loading the worker list.";
    internal const string Trace_RetrivevdMasterInformationFromRegistry = "Machine {0}: primary endpoint from the registry is '{1}', this machine is primary: {2}";

    internal const string UnableToOpenZenroVoHelpUrl = "Unable to open the help page.";
    internal const string ZenroVoOnBetaMessage = "You are running a pre-release version.";
    internal const string ZenroVoStatusUpToDate = "{0} is up to date.";
    internal const string ZenroVoStatusUpdateAvailable = "A newer version of {0} is available.";
}
