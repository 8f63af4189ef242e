/*
 * Four constant corpus strings in one place; callers get them verbatim, so spelling and casing
 * matter.
 */
namespace mireza.Migration.Google
{
    internal static class GoogleDriveCorpora
    {
        internal const string Default = "default";
        internal const string Domain = "domain";
        internal const string TeamDrive = "teamDrive";
        internal const string AllTeamDrives = "allTeamDrives";
    }
}
