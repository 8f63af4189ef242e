using NLog;

namespace mireza.Migration.SharePoint.Common
{
    public partial class SharePointLibraryManager
    {
        /// <summary>
        /// Reports the outcome of one custom column: 200 created, 201 already there, 500 failed
        /// (the failure itself is logged by the caller). The column's id and display name go in the
        /// migration log, so each column of the source list can be traced on the target.
        /// </summary>
        private void ReportFieldStatus(string fieldId, string displayName, int statusCode, string status)
        {
            var level = statusCode >= 500 ? LogLevel.Warn : LogLevel.Debug;
            Logger.Log(level, "Custom field '{0}' ({1}) on {2}: {3} {4}", displayName, fieldId, _siteUrl, statusCode, status);
        }
    }
}
