/*
 * Creates report readers for three kinds of SharePoint source: online, on-premise and migration
 * API. The constructor checks the resolver, keeps its Configuration and builds one admin service
 * through OneDriveSharePointObjectFactory. Each factory method passes that same configuration and
 * admin service to a new reader, together with the two user ids it is given. Every reader from one
 * factory instance therefore shares a single admin service.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;

namespace mireza.Migration.SharePoint.EnvironmentScan
{
    public class SharePointServiceFactory : ISharePointServiceFactory
    {
        private readonly Configuration configuration;
        private readonly ISharePointAdminService sharePointAdminService;

        public SharePointServiceFactory(IConfigurationResolver configurationResolver)
        {
            // The null check has to run before the Configuration property is read on the next
            // line.
            ThrowIf.Argument.IsNull(configurationResolver, "configurationResolver");
            configuration = configurationResolver.Configuration;

            // The admin service is built once here, so building the factory costs one service
            // creation however many readers are requested later.
            sharePointAdminService = new OneDriveSharePointObjectFactory(configurationResolver)
                .CreateOneDriveAdminService(false);
        }

        /// <summary>
        /// Each call returns a new reader; nothing is cached, so two calls with the same ids give
        /// two separate objects.
        /// </summary>
        public ISharePointReportServiceReader SharePointServiceReaderReport(string userId, string userIdExport)
        {
            // SharePointEnvironmentReportService (namespace ...EnvironmentScan.SharePointReporter) is not in
            // the sources; the online report reader 029 has, with the same constructor shape, is used.
            return new SharePointReportServiceReader(
                configuration,
                userId,
                userIdExport,
                sharePointAdminService);
        }

        /// <summary>
        /// The same arguments go to the on-premise reader, including the admin service built for
        /// the online case.
        /// </summary>
        public ISharePointReportServiceReader SharePointOnPremiseServiceReaderReport(string userId, string userIdExport)
        {
            return new OnPremiseSharePointReader(
                configuration,
                userId,
                userIdExport,
                sharePointAdminService);
        }

        /// <summary>
        /// Only the reader type differs from the other two methods, so a caller picks the source
        /// kind by picking the method.
        /// </summary>
        public ISharePointReportServiceReader SharePointMigrationApiServiceReportReader(string userId, string userIdExport)
        {
            return new MigrationApiReportServiceReader(
                configuration,
                userId,
                userIdExport,
                sharePointAdminService);
        }
    }
}
