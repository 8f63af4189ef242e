/// <summary>
/// Texts of the pre-flight test runner (ExportTestRunner) for its result column.
/// </summary>
internal static class Strings
{
    public const string ConfigureExport = "Configuring export...";
    public const string Successful = "Successful.";
    public const string FailedWithErrorPrefix = "Failed with error: ";
    public const string ConnectedToSqlServer = "Connected to the database server.";
    public const string Useable = "Useable.";
    public const string AdviceSitesNotEnabledForDomain = "Sites are not enabled for this domain; sites will not be migrated.";
    public const string UserDoesNoteHaveAccessToSites = "The user does not have access to Sites; sites will not be migrated for this user.";
}
