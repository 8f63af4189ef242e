/*
 * Picks a folder browser for each request and hands folder-listing and root-lookup calls on to it.
 * Browsers are cached in a MemoryCache keyed by configuration id; each entry is a
 * ConcurrentDictionary keyed by side and user. The service runs as one instance that takes
 * concurrent calls, so every request shares that cache. A cache miss prepares the configuration
 * through the helper and builds a source browser by export platform or a destination browser by
 * import platform.
 */
namespace PoweredBy.FolderExplorerService
{
    using System;
    using System.Collections.Concurrent;
    using System.ServiceModel;
    using System.Threading.Tasks;

    using mireza.Common;
    using mireza.Migration.Box;
    using mireza.Migration.Core;
    using mireza.Migration.ExchangeWS;
    using mireza.Migration.FileSystem;
    using mireza.Migration.Google;

    using NLog;

    using PoweredBy.Common.Requests;
    using PoweredBy.Domain.ConfigurationManagment;
    using PoweredBy.MigrationInterface;
    using PoweredBy.MigrationInterface.Models;

    using System.Runtime.Caching;

    /// <summary>
    /// Contains the business logic for the folder explorer.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class FolderExplorerService : IFolderExplorerService
    {
        private static readonly ILogger ServiceLogger = LogManager.GetLogger(nameof(FolderExplorerService));
        private readonly IFolderExplorerDependencies dependencies;
        private readonly IConfigurationHelper configurationHelper;
        /// <summary>
        /// Named per instance; in single-instance mode this one cache serves all concurrent calls.
        /// </summary>
        private readonly MemoryCache cache;
        private readonly CacheItemPolicy cacheItemPolicy;

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderExplorerService"/> class.
        /// </summary>
        /// <param name="dependencies">The other projects the service depends on.</param>
        /// <param name="configurationHelper">
        /// Instance of <see cref="IConfigurationHelper"/>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Throws when some required dependency has not been specified.
        /// </exception>
        public FolderExplorerService(
            IFolderExplorerDependencies dependencies,
            IConfigurationHelper configurationHelper)
        {
            if (dependencies == null)
            {
                throw new ArgumentNullException(nameof(dependencies));
            }

            this.cache = new MemoryCache(nameof(FolderExplorerService));
            // A one-second sliding expiration evicts a configuration's dictionary once nothing has
            // read it for a second. After that, the next call rebuilds the configuration and the
            // browser.
            this.cacheItemPolicy = new CacheItemPolicy() { SlidingExpiration = new TimeSpan(0, 0, 1) };
            this.dependencies = dependencies;
            // configurationHelper is not null-checked; a null value would first surface on a cache
            // miss in GetFolderExplorer.
            this.configurationHelper = configurationHelper;
        }

        /// <summary>
        /// Returns the subfolders in a specific folder.
        /// </summary>
        /// <param name="request"><see cref="ListFoldersRequest"/> instance.</param>
        /// <returns><see cref="ListFoldersResult"/> instance.</returns>
        public async Task<ListFoldersResult> ListFoldersAsync(ListFoldersRequest request)
        {
            try
            {
                var explorer = this.GetFolderExplorer(request);
                // Awaiting inside the try means failures from the asynchronous call are logged
                // too; the bare throw rethrows with the original stack.
                return await explorer.ListFoldersAsync(request.FolderId, request.SubrootId, request.PageNumber, request.PageSize);
            }
            catch (Exception exception)
            {
                ServiceLogger.Error(exception, "There was an error trying to list the folders.");
                throw;
            }
        }

        /// <summary>
        /// Returns the identifier for the topmost root.
        /// </summary>
        /// <param name="request"><see cref="BaseFolderExplorerRequest"/> instance.</param>
        /// <returns>The identifier for the topmost root.</returns>
        public async Task<string> GetRootId(BaseFolderExplorerRequest request)
        {
            // No try/catch here, so errors reach the caller without being logged by this service.
            var explorer = this.GetFolderExplorer(request);

            return await explorer.GetRootId();
        }

        private IFolderExplorer GetFolderExplorer(BaseFolderExplorerRequest request)
        {
            var key = request.ConfigurationId.ToString();
            // The cache holds one dictionary per configuration, keyed by side and user, so each
            // configuration, side and user gets its own browser.
            var usersDictionary = this.GetFromCache<ConcurrentDictionary<string, IFolderExplorer>>(key);
            // On a miss a new empty dictionary is stored; AddToCache removes any existing entry
            // first, so the stored dictionary replaces whatever was under the key.
            if (usersDictionary == null)
            {
                usersDictionary = new ConcurrentDictionary<string, IFolderExplorer>();
                this.AddToCache(key, usersDictionary);
            }

            // For example, a source request for user "user1" gives the key "source|user1"; the
            // same user on the destination side gets "destination|user1".
            var userKey = (request.IsSource ? "source|" : "destination|") + request.User;
            if (!usersDictionary.TryGetValue(userKey, out var explorer))
            {
                var configuration = this.configurationHelper.PrepareConfigurationToMigrate(
                    request,
                    request.ConfigurationId, false);

                // The key includes the source or destination flag, so each side gets its own
                // cached browser for a user.
                explorer = request.IsSource
                               ? this.CreateSourceFolderExplorer(configuration, request)
                               : this.CreateDestinationFolderExplorer(configuration, request);

                // If another call added the same key first, TryAdd returns false; this call still
                // returns its own explorer while the dictionary keeps the earlier one.
                usersDictionary.TryAdd(userKey, explorer);
            }

            return explorer;
        }
        
        private IFolderExplorer CreateSourceFolderExplorer(
            Configuration configuration,
            BaseFolderExplorerRequest request)
        {
            var user = request.User;
            // A value that is already a valid email is used as is; a bare name gets "@" plus the
            // configuration's ExportDomain appended.
            var userAddress = StringUtil.IsValidEmail(user) ? user : string.Format("{0}@{1}", user, configuration.ExportDomain);

            switch (configuration.MigrationPlatform)
            {
                case MigrationPlatformExport.GoogleDrive:
                    return new GoogleDriveFolderExplorer(configuration, userAddress, request.UserType == UserType.Drive, true);

                case MigrationPlatformExport.FileSystem:
                    return new FileSystemFolderExplorer(userAddress);

                // Switch cases are tried in order, so GoogleDrive and FileSystem keep their own
                // branches. Any platform the helper accepts here, Box included, gets a
                // OneDriveFolderExplorer.
                case var exportEnum
                    when PlatformVersionHelper.IsExportPlatformHostedExchangeAndO365And2007Plus(exportEnum):
                        return new OneDriveFolderExplorer(configuration, userAddress);

                case MigrationPlatformExport.Box:
                    return new BoxFolderExplorer(configuration, userAddress);

                // The exception reaches ListFoldersAsync, which logs and rethrows it.
                default:
                    throw new InvalidOperationException(
                        "This operation doesn't support this source migration platform.");
            }
        }

        private IFolderExplorer CreateDestinationFolderExplorer(
            Configuration configuration,
            BaseFolderExplorerRequest request)
        {
            // Only a Google Drive import is handled; the explorer gets the configuration alone,
            // and the request's user is not used.
            switch (configuration.MigrationPlatformImport)
            {
                case MigrationPlatformImport.GoogleDrive:
                    return new SharedDriveExplorer(configuration);

                default:
                    throw new InvalidOperationException(
                        "This operation doesn't support this source migration platform.");
            }
        }

        private T GetFromCache<T>(string key)
        {
            // Reading an entry also resets its sliding expiration, so frequent calls keep the
            // dictionary alive.
            var cached = cache.Get(key);

            if (cached == null)
            {
                return default(T);
            }

            // Throws InvalidCastException if the key holds a different type; this class stores
            // only dictionaries under configuration ids.
            return (T)cached;
        }

        private void AddToCache(string key, object objectToAdd)
        {
            // MemoryCache.Add does not overwrite an existing key, so the old entry is removed
            // first for the new one to take effect.
            this.cache.Remove(key);
            this.cache.Add(key, objectToAdd, this.cacheItemPolicy);
        }
    }
}
