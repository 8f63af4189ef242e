/*
 * Builds the OneDrive and SharePoint services, importers, exporters and admin objects, all from
 * the one IConfigurationResolver given to the constructor. Both the import service and the
 * exporter switch on IsSharePointMigrationApi. When it is off, plain CSOM/REST-based objects are
 * returned. When it is on, Azure Storage retry and request options are prepared, a container/queue
 * manager is chosen (Office 365-provided storage or an own storage account), and a job database
 * and job manager are wired in with a manifest builder. The resolver is the only state kept. Every
 * CreateOneDriveCsom call yields a new client, so the admin service and the service it is passed
 * to hold separate CSOM instances.
 */
using System;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.MigrationApi;
using mireza.Migration.SharePoint.MigrationApi.AzureServiceWrapper;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using mireza.Migration.SharePoint.MigrationApi.ManifestReader;
using mireza.Migration.SharePoint.O365Group;
using mireza.Migration.SharePoint.O365Group.Service;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.Queue;
using Microsoft.Azure.Storage.RetryPolicies;
using Microsoft.Azure.Storage.Shared.Protocol;
using NLog;

namespace mireza.Migration.SharePoint
{
	public class OneDriveSharePointObjectFactory : IOneDriveSharePointObjectFactory
	{
		/// <summary>
		/// One static NLog logger shared by all instances; every trace and debug message below goes
		/// through it.
		/// </summary>
		private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Supplies domain, authentication method, Azure account credentials and the Configuration
		/// object read by every factory method; it is the factory's only instance state.
		/// </summary>
		private readonly IConfigurationResolver _configurationResolver;

		public OneDriveSharePointObjectFactory(IConfigurationResolver configurationResolver)
		{
			// A null resolver fails here at construction rather than later on first use.
			_configurationResolver = configurationResolver ?? throw new ArgumentNullException(nameof(configurationResolver));
		}

		/// <summary>
		/// Config, admin service, CSOM and REST clients are built once up front, so both branches
		/// receive the same instances. isTestConnection only changes the retry count in the
		/// migration-API branch; the standard branch ignores it.
		/// </summary>
		public ISharePointOnlineService CreateSharePointOnlineService(UserConfiguration userConfiguration, string unifiedGroupMicrosoftTeamUrl = null, bool isTestConnection = false, bool isSitesMigration = false, IUserStatistics userStatistics = null)
		{
			IOneDriveConfig oneDriveConfig = CreateOneDriveConfig(_configurationResolver.Domain, userConfiguration.ImportName, isSitesMigration);
			ISharePointAdminService oneDriveAdminService = CreateOneDriveAdminService();
			IOneDriveCsom oneDriveCsom = CreateOneDriveCsom();
			IOneDriveRest oneDriveRest = CreateOneDriveRest();

			// Stays null unless certificate-based OAuth is configured, and the null is passed on
			// to whichever service is built.
			IGraphServiceReader graphServiceReader = null;
			if (_configurationResolver.AuthenticationMethod == ExchangeWSAuthenticationMethod.EwsOAuthCertificateBased)
			{
				graphServiceReader = new GraphServiceFactory().CreateServiceReader(_configurationResolver);
			}

			// Database access for the InternalDocument type, scoped to this user's import name; it
			// is shared with the returned service.
			IDbAccess db = DbAccessFactory.Create(_configurationResolver.Configuration, typeof(InternalDocument), userConfiguration.ImportName, true, false, false);

			// The migration-API branch returns early, so the standard service below is built only
			// when that setting is off.
			if (_configurationResolver.IsSharePointMigrationApi)
			{
				return CreateMigrationApiSharePointOnlineService(userConfiguration, unifiedGroupMicrosoftTeamUrl, oneDriveCsom, oneDriveAdminService, oneDriveConfig, oneDriveRest, graphServiceReader, db, userStatistics, isTestConnection);
			}


			LOGGER.Trace(@"Creating SharePoint standard SharePoint Online Service. Domain: {0}", _configurationResolver.Domain);
			ISharePointOnlineService importService = new SharePointOnlineService(userConfiguration, oneDriveAdminService, oneDriveConfig, oneDriveCsom, oneDriveRest, _configurationResolver, graphServiceReader, db, userStatistics, unifiedGroupMicrosoftTeamUrl);

			return importService;
		}

		/// <summary>
		/// Assembles the migration-API import service. Everything it builds is new per call, except
		/// the arguments passed in from CreateSharePointOnlineService.
		/// </summary>
		private ISharePointOnlineService CreateMigrationApiSharePointOnlineService(UserConfiguration userConfiguration, string unifiedGroupMicrosoftTeamUrl, IOneDriveCsom oneDriveCsom, ISharePointAdminService oneDriveAdminService, IOneDriveConfig oneDriveConfig, IOneDriveRest oneDriveRest, IGraphServiceReader grapgServiceReader, IDbAccess db, IUserStatistics userStatistics, bool isTestConnection)
		{
			LOGGER.Trace(@"{0}: Creating SharePoint Online Service using migration API. Domain: {1}", nameof(CreateMigrationApiSharePointOnlineService), _configurationResolver.Domain);


			#region AzureContainerQueueManager

			IAzureContainerQueueManager azureContainerQueueManager;
			IRetryExecuter retryExecute;

			// The storage client's ExponentialRetry takes the backoff as its delta and a retry
			// count. In a connection test the count drops to 1 so the test ends quickly; for
			// example, backoff 5 and a configured count of 4 become 5 s and 1 retry.
			int azureRetryBackoffSeconds = _configurationResolver.Configuration.SharePointOnlineMigrationApiStorageRetryBackoffSeconds;
			int azureRetryCount = isTestConnection ? 1 : _configurationResolver.Configuration.SharePointOnlineMigrationApiStorageRetryCount;
			IRetryPolicy azureAccountStorageClientRetryPolicy = new ExponentialRetry(TimeSpan.FromSeconds(azureRetryBackoffSeconds), azureRetryCount);
			// A second retry layer used by the queue manager and job manager. It takes the
			// configured count directly and the backoff converted to milliseconds, so 5 s becomes
			// 5000.
			retryExecute = new RetryExecuterBase(new RetryExecuterManualConfiguration(_configurationResolver.Configuration.SharePointOnlineMigrationApiStorageRetryCount, azureRetryBackoffSeconds * 1000, 10000));

			// StoreContentMD5 makes the storage client save an MD5 hash of each uploaded blob's
			// content.
			var blobRequestOptions = new BlobRequestOptions
			{
				RetryPolicy = azureAccountStorageClientRetryPolicy,
				ChecksumOptions = new ChecksumOptions
				{
					StoreContentMD5 = true
				}
			};

			// Requests carry the application's user agent, and the storage client's own logging is
			// switched off.
			var operationContext = new OperationContext
			{
				CustomUserAgent = VersionHelper.GetUserAgent(),
				LogLevel = Microsoft.Azure.Storage.LogLevel.Off
			};

			// Queue calls share the same retry policy instance as blob calls.
			var queueRequestOptions = new QueueRequestOptions
			{
				RetryPolicy = azureAccountStorageClientRetryPolicy
			};


			// With AzureHosted, the wrapper receives only the options and no account credentials.
			// The else branch connects to the configured account over HTTPS (the true argument)
			// and also passes the node id to the manager.
			if (_configurationResolver.Configuration.SharePointOnlineMigrationApiStorage == SharePointMigrationApiStorage.AzureHosted)
			{
				azureContainerQueueManager = new AzureContainerQueueOffice365Manager(_configurationResolver.Configuration, oneDriveCsom, new AzureServiceWrapperO365(queueRequestOptions, operationContext, blobRequestOptions), retryExecute);
			}
			else //content store Azure
			{
				var account = new CloudStorageAccount(new Microsoft.Azure.Storage.Auth.StorageCredentials(_configurationResolver.AzureAccountName, _configurationResolver.AzureAccountKey), true);
				CloudBlobClient cloudBlobClient = account.CreateCloudBlobClient();
				CloudQueueClient cloudQueueClient = account.CreateCloudQueueClient();

				var azureServiceWrapper = new AzureServiceWrapper(cloudBlobClient, cloudQueueClient, blobRequestOptions, operationContext, queueRequestOptions);
				azureContainerQueueManager = new AzureContainerQueueHostedManager(_configurationResolver.Configuration, userConfiguration.NodeId, azureServiceWrapper, retryExecute);
			}



			#endregion

			#region MigrationApiJobManager

			// A separate database handle for import-job records. CheckSchema runs before the job
			// manager is created so the job table is ready before first use.
			IDbAccess dbJobs = DbAccessFactory.Create(_configurationResolver.Configuration, typeof(InternalSharePointMigrationApiImportJob), userConfiguration.ImportName, true, true, false);
			dbJobs.CheckSchema();


			var migrationApiJobManager = new MigrationApiJobManager(_configurationResolver, userStatistics,
				azureContainerQueueManager, dbJobs, oneDriveCsom, retryExecute, userConfiguration.ImportName);

			#endregion

			// The same container/queue manager instance is shared by the service, the manifest
			// builder and the job manager. The builder splits content into packages using the
			// configured size and item limits.
			ISharePointOnlineService importService = new MigrationApiImportService(userConfiguration, oneDriveAdminService, oneDriveConfig, oneDriveCsom, oneDriveRest, _configurationResolver
				, grapgServiceReader, db, userStatistics, azureContainerQueueManager, new MigrationApiManifestBuilder(azureContainerQueueManager, _configurationResolver.Configuration.SharePointOnlineMigrationApiMaxPackageSize, _configurationResolver.Configuration.SharePointOnlineMigrationApiMaxPackageItems), migrationApiJobManager, unifiedGroupMicrosoftTeamUrl);
			return importService;
		}

		/// <summary>
		/// Standard importer; it does not depend on the migration-API setting.
		/// </summary>
		public IOneDriveImporter CreateOneDriveImporter(UserConfiguration user, ISharePointOnlineService sharePointOnlineService)
		{
			LOGGER.Trace(@"Creating SharePoint standard Importer. Domain: {0}", _configurationResolver.Domain);

			IOneDriveImporter importer = new OneDriveImporter(_configurationResolver.Configuration, user, sharePointOnlineService);
			return importer;
		}

		/// <summary>
		/// The unified-groups chat check runs first, so that case throws before any exporter or
		/// CSOM client is created.
		/// </summary>
		public IOneDriveExporter CreateOneDriveExporter(UserConfiguration userConfiguration, IUserStatistics userStatistics, IOneDriveServiceReader oneDriveServiceReader, IImportMonitor importMonitor, IExportBatchManager exportBatchManager, IFailedItemManager failedItemManager, string destinationUrl, bool isPrivateMicrosoftTeamChannel)
		{
			if (IsUnifiedGroupsChat(userConfiguration, destinationUrl, isPrivateMicrosoftTeamChannel))
			{
				throw new MicrosoftGroupTeamException(@"Microsoft Groups Conversations of type 'chat' are not supported for Migration B");
			}

			if (!_configurationResolver.IsSharePointMigrationApi)
			{
				IOneDriveExporter exporter = new OneDriveExporter(_configurationResolver.Configuration, oneDriveServiceReader, userConfiguration, importMonitor, userStatistics, exportBatchManager, failedItemManager, destinationUrl);
				return exporter;
			}
			else
			{
				// One CSOM client is shared by the export service and the exporter built from it.
				var oneDriveCsom = CreateOneDriveCsom();

				var migrationApiExportService = CreateMigrationApiExportService(userConfiguration, userStatistics, oneDriveCsom, importMonitor);

				IOneDriveExporter exporter = new OneDriveSharePointExporter(oneDriveServiceReader, oneDriveCsom, migrationApiExportService, importMonitor, userStatistics, _configurationResolver.Configuration, userConfiguration, exportBatchManager, failedItemManager, destinationUrl);

				return exporter;
			}

		}

		/// <summary>
		/// Passes the package size and item limits straight through to the batch manager, scoped by
		/// import name.
		/// </summary>
		public IExportBatchManager CreateExportBatchManager(UserConfiguration userConfiguration, long maxPackageSize, int maxPackageItems)
		{
			return new ExportBatchManager(_configurationResolver.Configuration, userConfiguration.ImportName, maxPackageSize, maxPackageItems);
		}

		/// <summary>
		/// True only when all four hold: no destination URL, the private-channel flag is set, and
		/// both the source and export object types are UnifiedGroup. Any non-empty URL makes it
		/// false.
		/// </summary>
		private static bool IsUnifiedGroupsChat(UserConfiguration userConfiguration, string destinationUrl, bool isPrivateMicrosoftTeamChannel)
		{
			return string.IsNullOrEmpty(destinationUrl) && isPrivateMicrosoftTeamChannel && userConfiguration.ObjectType == UserType.UnifiedGroup && userConfiguration.ExportObjectType == UserType.UnifiedGroup;
		}

		/// <summary>
		/// Always connects to the configured storage account over HTTPS, with no AzureHosted
		/// choice. Backoff and count come from the export-specific settings, and no MD5 option is
		/// set.
		/// </summary>
		public IMigrationApiExportService CreateMigrationApiExportService(UserConfiguration userConfiguration, IUserStatistics userStatistics, IOneDriveCsom oneDriveCsom, IImportMonitor importMonitor)
		{
			bool isUpdateable = true;

			int azureRetryBackoffSeconds = _configurationResolver.Configuration.SharePointOnlineMigrationApiStorageRetryBackoffSecondsExport;
			int azureRetryCount = _configurationResolver.Configuration.SharePointOnlineMigrationApiStorageRetryCountExport;
			IRetryPolicy azureAccountStorageClientRetryPolicy = new ExponentialRetry(TimeSpan.FromSeconds(azureRetryBackoffSeconds), azureRetryCount);
			IRetryExecuter retryExecute = new RetryExecuterBase(new RetryExecuterManualConfiguration(_configurationResolver.Configuration.SharePointOnlineMigrationApiStorageRetryCount, azureRetryBackoffSeconds * 1000, 10000));

			var blobRequestOptions = new BlobRequestOptions
			{
				RetryPolicy = azureAccountStorageClientRetryPolicy
			};

			var operationContext = new OperationContext
			{
				CustomUserAgent = VersionHelper.GetUserAgent(),
				LogLevel = Microsoft.Azure.Storage.LogLevel.Off
			};

			var queueRequestOptions = new QueueRequestOptions
			{
				RetryPolicy = azureAccountStorageClientRetryPolicy
			};

			var account = new CloudStorageAccount(new Microsoft.Azure.Storage.Auth.StorageCredentials(_configurationResolver.AzureAccountName, _configurationResolver.AzureAccountKey), true);
			var cloudBlobClient = account.CreateCloudBlobClient();
			var cloudQueueClient = account.CreateCloudQueueClient();

			var azureServiceWrapper = new AzureServiceWrapper(cloudBlobClient, cloudQueueClient, blobRequestOptions, operationContext, queueRequestOptions);

			// The manifest reader is scoped to the import name, the service to the node id, and
			// isUpdateable is fixed to true.
			var migrationApiExportService = new MigrationApiExportService(new ManifestReaderExport(_configurationResolver.Configuration, oneDriveCsom, userConfiguration.ImportName, true), azureServiceWrapper, oneDriveCsom, _configurationResolver.Configuration, userConfiguration.NodeId, retryExecute, isUpdateable, userStatistics, null);

			return migrationApiExportService;
		}

		/// <summary>
		/// On-premises returns an admin service over a new CSOM client. Online also builds a Graph
		/// reader, whatever the authentication method.
		/// </summary>
		public ISharePointAdminService CreateOneDriveAdminService(bool forceCheckSiteGlobalAdministrator = false)
		{
			LOGGER.Trace(@"Creating SharePoint standard Admin service. Domain: {0}", _configurationResolver.Domain);

			if (_configurationResolver.IsSharePointOnPremise)
			{
				ISharePointAdminService importService = new SharePointOnPremiseAdminService(_configurationResolver.Configuration, CreateOneDriveCsom());
				return importService;
			}
			else
			{

				IGraphServiceReader graphServiceReader = new GraphServiceFactory().CreateServiceReader(_configurationResolver);
				ISharePointAdminService importService = new SharePointOnlineAdminService(CreateOneDriveCsom(), _configurationResolver, graphServiceReader);
				return importService;
			}

		}




		/// <summary>
		/// Returns a new client on each call; callers that need to share one must keep the returned
		/// instance.
		/// </summary>
		public IOneDriveCsom CreateOneDriveCsom()
		{
			return new OneDriveCsomClient(_configurationResolver);
		}

		/// <summary>
		/// Returns a new REST client on each call, built from the same resolver.
		/// </summary>
		public IOneDriveRest CreateOneDriveRest()
		{
			return new OneDriveRestClient(_configurationResolver);
		}

		/// <summary>
		/// Logs the inputs and then the built config, whose ToString output appears in the trace.
		/// </summary>
		public IOneDriveConfig CreateOneDriveConfig(string domainName, string userName, bool isSitesMigration)
		{
			LOGGER.Trace(@"Creating Config for domain '{0}' and user '{1}'. Is Sites Migration: {2}", domainName, userName, isSitesMigration);
			var oneDriveConfig = new OneDriveConfig(domainName, userName, isSitesMigration);
			LOGGER.Trace("Custom config: {0}", oneDriveConfig);
			return oneDriveConfig;
		}

		/// <summary>
		/// Logs the import name and admin user name before building the Teams group importer.
		/// </summary>
		public IO365GroupImporter CreateO365GroupImporter(UserConfiguration userConfiguration, IUserStatistics statistics)
		{
			LOGGER.Trace(@"Creating Office 365 Group Importer. ImportName: {0}, AdminName: {1}", userConfiguration.ImportName, _configurationResolver.AdminUserName);
			var service = new TeamsGroupImporter(_configurationResolver, statistics, userConfiguration);
			return service;
		}

		public IGraphGroupService CreateGraphGroupService()
		{
			return new GraphGroupService(_configurationResolver.Configuration);
		}

		public IO365GroupsExporterHelper CreateO365GroupExporterHelper()
		{
			LOGGER.Trace(@"Creating Office 365 groups exporter helper");
			var exporterHelper = new O365GroupExporterHelper(_configurationResolver.Configuration);
			return exporterHelper;
		}

		/// <summary>
		/// Builds a reader for the export-side tenant using the Export credentials and domain from
		/// the given configuration, while the admin service still comes from this factory's
		/// resolver. SetUp is called with a config for the same export domain and user before the
		/// reader is returned.
		/// </summary>
		public IOneDriveServiceReader CreateOneDriveServiceReader(Core.Configuration configuration, string importName, string userIdExport, bool forceCheckSiteGlobalAdministrator, bool isSiteMigration)
		{
			LOGGER.Debug(@"Create OneDriveServiceReader for destination migration");
			var sharePointAdminService = CreateOneDriveAdminService();
			// The admin URL is derived by OneDriveHelper from the export domain, the hybrid flag
			// and any explicit admin URL.
			IOneDriveServiceReader exportService = new OneDriveServiceReader(configuration, sharePointAdminService, configuration.ExchangeWsAdminNameExport, configuration.ExchangeWsAdminPasswordExport, configuration.ExchangeWsDomainNameExport, OneDriveHelper.GetCheckSharePointAdminUrl(configuration.ExchangeWsDomainNameExport, configuration.SharePointHybridExport, configuration.SharePointAdminUrlExport), false, importName, userIdExport);
			var oneDriveConfig = CreateOneDriveConfig(configuration.ExchangeWsDomainNameExport, userIdExport, isSiteMigration);
			exportService.SetUp(isSiteMigration, oneDriveConfig);

			return exportService;
		}

	}



}
