/*
 * Creates ISharePointReportServiceReader instances through three methods, one for each reader
 * variant named in the method, and all of them take the same pair of user id strings.
 */
using mireza.Migration.SharePoint.EnvironmentScan;

namespace mireza.Migration.SharePoint
{
    public interface ISharePointServiceFactory
    {
        ISharePointReportServiceReader SharePointServiceReaderReport(string userId, string userIdExport);

        ISharePointReportServiceReader SharePointOnPremiseServiceReaderReport(string userId, string userIdExport);

        ISharePointReportServiceReader SharePointMigrationApiServiceReportReader(string userId, string userIdExport);
    }
}
