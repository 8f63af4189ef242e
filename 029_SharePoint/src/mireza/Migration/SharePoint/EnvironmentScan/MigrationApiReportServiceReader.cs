/*
 * Gives an environment scan site details and per-library file and folder reports by running a
 * SharePoint migration API export. The constructor builds, once, the CSOM object, manifest reader,
 * retry executer and Azure Storage blob and queue clients. Each report call reuses these in a new
 * export service. It resolves the library's list configuration and hands the caller's item
 * delegate to that export.
 */
using System;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.MigrationApi;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using mireza.Migration.SharePoint.MigrationApi.AzureServiceWrapper;
using mireza.Migration.SharePoint.MigrationApi.ManifestReader;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.RetryPolicies;
using Microsoft.Azure.Storage.Auth;
using Microsoft.Azure.Storage.Queue;
using Microsoft.Azure.Storage.Shared.Protocol;
using Microsoft.Azure.Storage;
using mireza.Common;
using mireza.Migration.Core.EnvironmentScan.SharePoint;

namespace mireza.Migration.SharePoint.EnvironmentScan
{
   public class MigrationApiReportServiceReader : OneDriveServiceReader, ISharePointReportServiceReader
    {
        /// <summary>
        /// Shared by the manifest reader, every export service created here, and the per-library
        /// configuration lookup, so all of them use one CSOM instance.
        /// </summary>
        private readonly IOneDriveCsom _spCsom;
      
        private readonly IAzureServiceWrapper _azureServiceWrapper;
        private readonly IManifestReader _manifestReader;
        private readonly IRetryExecuter _retryExecuter;



        /// <summary>
        /// Passes the export-side admin name, password, domain and SharePoint admin URL to the base
        /// reader.
        /// </summary>
        public MigrationApiReportServiceReader(Configuration configuration, string userId, string serviceTargetUrl, ISharePointAdminService sharePointAdminService): base(configuration, sharePointAdminService, configuration.ExchangeWsAdminNameExport, configuration.ExchangeWsAdminPasswordExport, configuration.ExchangeWsDomainNameExport, configuration.SharePointAdminUrlExport, false, userId, serviceTargetUrl)
        {
            

            IOneDriveSharePointObjectFactory objectFactory = new OneDriveSharePointObjectFactory(new ConfigurationResolver(configuration, true, false));

            


            this._spCsom = objectFactory.CreateOneDriveCsom();

            
            int retryBackoffTime = configuration.SharePointOnlineMigrationApiStorageRetryBackoffSeconds;
            int retryCount = configuration.SharePointOnlineMigrationApiStorageRetryCount;
            // One exponential policy is reused by both blob and queue request options.
            var retryPolicy = new ExponentialRetry(TimeSpan.FromSeconds(retryBackoffTime), retryCount);
            // The same backoff seconds also drive this executer, which takes milliseconds: 5
            // seconds becomes 5000.
            _retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(configuration.SharePointOnlineMigrationApiStorageRetryCount, retryBackoffTime * 1000, 10000));


            _manifestReader = new ManifestReaderExport(configuration, _spCsom, userId, true);

            // StoreContentMD5 makes the storage client compute and store an MD5 hash for uploaded
            // blob content.
            var blobRequestOptions = new BlobRequestOptions
            {
                RetryPolicy = retryPolicy,
                ChecksumOptions = new ChecksumOptions
                {
                    StoreContentMD5 = true,
                }
            };

            // Every storage request carries the application's user agent, with storage client
            // logging turned off.
            var operationContext = new OperationContext
            {
                CustomUserAgent = VersionHelper.GetUserAgent(),
                LogLevel = Microsoft.Azure.Storage.LogLevel.Off
            };

            var queueRequestOptions = new QueueRequestOptions
            {
                RetryPolicy = retryPolicy
            };

            // The true argument selects HTTPS endpoints for the export storage account built from
            // the configured name and key.
            var storageAccount = new CloudStorageAccount(new StorageCredentials(configuration.SharePointOnlineMigrationApiStorageAccountNameExport, configuration.SharePointOnlineMigrationApiStorageAccountKeyExport), true);
            var cloudBlobClient = storageAccount.CreateCloudBlobClient();
            var cloudQueueClient = storageAccount.CreateCloudQueueClient();

            // Both clients are wrapped together with their options and the shared operation
            // context, so blob and queue calls follow the same retry and user-agent settings.
            _azureServiceWrapper = new AzureServiceWrapper(cloudBlobClient, cloudQueueClient, blobRequestOptions, operationContext, queueRequestOptions);
        }



        public SharePointSiteDetail GetSiteDetails(string siteUrl)
        {
            return base.GetSiteAdminsSiteTitle(siteUrl, 0);
        }

        

        /// <summary>
        /// Validates its arguments, then builds a fresh export service for this library and runs it
        /// in environment-scan mode.
        /// </summary>
        public void ProcessFilesFoldersReport(InternalSharePointList library, Core.OneDriveSharePoint.Delegates.ProcessReportItemDelegate processItem, SharePointScanProcessUserContext sharePointScanProcessUserContext)
        {

            ThrowIf.Argument.IsNull(library, "library");
            ThrowIf.Argument.IsNull(processItem, "processItem");
            ThrowIf.Argument.IsNull(sharePointScanProcessUserContext, "sharePointScanProcessUserContext");

            const bool isEncryptionEnabled = true;
            // Hashing the import name gives every library in the same import the same manifest
            // key.
            string sharedAccessManifestKey = StringUtil.SHA1(sharePointScanProcessUserContext.ImportName);
            
            const IUserStatistics userStatistics = null;

            var migrationApiService = new MigrationApiExportService(_manifestReader, _azureServiceWrapper, _spCsom, _configuration, sharedAccessManifestKey, _retryExecuter, isEncryptionEnabled, userStatistics, null);


            // Looks up the library by title under the authenticate URL to get the site URL, list
            // id and list URL the export needs.
            var config = _spCsom.GetMigrationApiConfiguration(Config.AuthenticateUrl, library.Title, 0);            
            // The caller's delegate and user context travel inside this configuration, and
            // IsEnvironmentScan marks the run as a scan.
            var exportConfig = new MigrationApiExportConfiguration(config.SiteUrl, config.ListId, config.ListUrl) { IsEnvironmentScan = true, ProcessItem = processItem, SharePointUserContext = sharePointScanProcessUserContext };

            migrationApiService.Process(exportConfig);



        }
    }
}
