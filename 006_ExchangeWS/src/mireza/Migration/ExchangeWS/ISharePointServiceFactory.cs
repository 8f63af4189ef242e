/*
 * Factory contract that builds SharePoint report readers from the migration configuration and
 * admin credentials. The general method also takes an admin URL and an on-premise switch, the
 * on-premise method omits both, and each takes two user ids (userId and userIdExport).
 */
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS.EnvironmentScan;

namespace mireza.Migration.ExchangeWS
{
    public interface ISharePointServiceFactory
    {
        ISharePointReportServiceReader SharePointServiceReaderReport(
            Configuration configuration,
            string adminUserName,
            string adminPassword,
            string domainName,
            string sharePointAdminUrl,
            bool isSharePointOnPremise,
            string userId,
            string userIdExport
        );

        ISharePointReportServiceReader SharePointOnPremiseServiceReaderReport(
            Configuration configuration,
            string adminUserName,
            string adminPassword,
            string domainName,
            string userId, 
            string userIdExport);
    }
}
