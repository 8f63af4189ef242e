/*
 * Places a configuration's attached data files where a migration run can read them and points the
 * matching Configuration properties at those locations. Each entry is keyed by a Configuration
 * property name. Its bytes are either written to disk or added to an SQLite-backed dictionary
 * named "Binary files", depending on AsFile, and the property is set to the target path either
 * way. SynchronizeProjectFiles takes its entries from stored configuration file records under the
 * customer's files folder, while PreparingMigrationFilesData takes them from JSON in the start
 * request and uses a DataFiles folder. BuildMigrationPath picks the root folder and a timestamped
 * configuration file path, and EnsureInsideFolder rejects built paths that resolve outside their
 * base folder.
 */
using MelveVia.Grpc.Common.Interfaces;
using mireza.Migration.Core;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Transactions;

namespace PoweredBy.Domain.ConfigurationManagment
{
    public partial class ConfigurationFilesManager : IConfigurationFilesManager
    {
        private readonly IStorageLocationManager _storageLocationManager;
        private readonly IConfigurationFileRepository _configurationFileRepository;
        private readonly global::PoweredBy.Domain.Interfaces.IConfigurationProvider _configurationProvider;
        private readonly IUserInfoProvider _userInfoProvider;

        /// <summary>
        /// Every dependency is required, and a null one throws ArgumentNullException at
        /// construction.
        /// </summary>
        public ConfigurationFilesManager(IStorageLocationManager storageLocationManager, IConfigurationFileRepository configurationFileRepository, global::PoweredBy.Domain.Interfaces.IConfigurationProvider configurationProvider, IUserInfoProvider userInfoProvider)
        {
            _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            _configurationFileRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
            _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        }

        private static readonly Logger Logger = LogManager.GetLogger(nameof(ConfigurationFilesManager));
        public void SynchronizeProjectFiles(Configuration configuration, Guid customerId, Guid configurationId)
        {
            // Each stored file lands directly in this per-customer, per-configuration folder,
            // named after its property key.
            var projectRootFolder = _storageLocationManager.GetFilesFolder(customerId, configurationId.ToString());

            var configurationInfoFiles = _configurationFileRepository.GetConfigurationFiles(configurationId).ToList();

            var cfgType = typeof(Configuration);

            // The result is keyed by Configuration property name, and each value carries the bytes
            // and the AsFile flag.
            var configurationFilesData = ConfigurationUtils.GetConfigurationFiles(configuration, configurationInfoFiles);
            // Suppress runs the file writes and dictionary inserts outside any ambient transaction
            // the caller may hold.
            using (var ts = new TransactionScope(TransactionScopeOption.Suppress, TransactionScopeAsyncFlowOption.Enabled))
            {
                var sqliteDictionary = new GenericSqliteBackedDictionary<InternalBinaryFileData, List<byte>>(configuration, "Binary files", false);
                foreach (var kvPair in configurationFilesData)
                {
                    // The key is resolved by reflection, so it must match a public property name
                    // of Configuration exactly.
                    var prop = cfgType.GetProperty(kvPair.Key);
                    // For example, key "ImportFile" gives projectRootFolder/ImportFile, and a key
                    // containing ".." that climbs out of the folder throws instead.
                    var path = EnsureInsideFolder(projectRootFolder, Path.Combine(projectRootFolder, kvPair.Key));
                    prop.SetValue(configuration, path);
                    if (kvPair.Value.AsFile)
                    {
                        // An existing file is deleted first, so the new bytes fully replace it.
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                        File.WriteAllBytes(path, kvPair.Value.Data);
                    }
                    else
                    {
                        // Entries not kept as files are stored in the SQLite-backed dictionary
                        // under the same path, and that path is what the property points to.
                        sqliteDictionary.Add(path, kvPair.Value.Data.ToList());
                    }
                }

                ts.Complete();
            }
        }

        public void PreparingMigrationFilesData(StartMigrationData data, Configuration configuration)
        {
            // A null or empty dictionary skips everything, and no DataFiles folder is created
            // then.
            var files = JsonConvert.DeserializeObject<Dictionary<string, MigrationStartFileData>>(data.SerializedFilesData);
            if (files != null && files.Count > 0)
            {
                // The folder is StorageLocationFolder/ApplicationName/DataFiles. The application
                // name comes from the request, so it is checked to stay under the storage
                // location.
                var rootFolder = EnsureInsideFolder(configuration.StorageLocationFolder, Path.Combine(configuration.StorageLocationFolder, data.ApplicationName, "DataFiles"));
                if (!Directory.Exists(rootFolder))
                {
                    Directory.CreateDirectory(rootFolder);
                }

                using (var ts = new TransactionScope(TransactionScopeOption.Suppress, TransactionScopeAsyncFlowOption.Enabled))
                {
                    var sqliteDictionary = new GenericSqliteBackedDictionary<InternalBinaryFileData, List<byte>>(configuration, "Binary files", false);
                    foreach (var file in files)
                    {
                        // Each entry gets a ".dat" name, so key "ImportFile" becomes
                        // DataFiles/ImportFile.dat.
                        var path = EnsureInsideFolder(rootFolder, Path.Combine(rootFolder, file.Key + ".dat"));
                        var prop = file.Key.GetPropertyInfo<Configuration>();
                        prop.SetValue(configuration, path);
                        try
                        {
                            if (file.Value.AsFile)
                            {
                                if (File.Exists(path))
                                {
                                    File.Delete(path);
                                }
                                File.WriteAllBytes(path, file.Value.Data);
                            }
                            else
                            {
                                sqliteDictionary.Add(path, file.Value.Data.ToList());
                            }              
                        }
                        catch (Exception ex)
                        {
                            // The failing path is logged before rethrowing, so the caller still
                            // sees the original exception and Complete is skipped.
                            Logger.Error(ex, "Logging error of saving file {FilePath}", path);
                            throw;
                        }
                    }
                    ts.Complete();
                }
            }
        }

        public void BuildMigrationPath(StartMigrationData data, Configuration configuration, out string rootFolder, out string temporaryConfigurationPath)
        {
            // The file name is derived from the current UTC time by the storage location manager.
            var configFileName = _storageLocationManager.BuildConfigurationFileNameByDate(DateTime.UtcNow);
            if (data.IsRequestForDesktop)
            {
                // Desktop requests keep everything under the configuration's own storage folder.
                // CreateDirectory does nothing when Temp already exists.
                rootFolder = EnsureInsideFolder(configuration.StorageLocationFolder, Path.Combine(configuration.StorageLocationFolder, configuration.ApplicationName));
                var tempFolder = Path.Combine(rootFolder, "Temp");
                Directory.CreateDirectory(tempFolder);
                temporaryConfigurationPath = Path.Combine(tempFolder, configFileName);
            }
            else
            {
                // Other requests let the storage location manager derive both paths from the
                // customer id and application name.
                rootFolder = _storageLocationManager.GetProjectRootFolder(data.CustomerId, data.ApplicationName);
                temporaryConfigurationPath = _storageLocationManager.GetConfigurationFilePath(data.CustomerId, data.ApplicationName, configFileName);
            }
        }

        private static string EnsureInsideFolder(string baseFolder, string path)
        {
            // An empty or null base is treated as the current directory, and both sides are made
            // absolute so ".." segments are resolved before comparing.
            var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            var relative = FrameworkExtensions.GetRelativePath(fullBase, Path.GetFullPath(path));
            // For example, base C:\data and path C:\data\..\x give relative "..\x" and throw. A
            // path on another drive yields a rooted relative path and also throws. C:\data itself
            // gives "." and passes.
            if (relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar) || relative.StartsWith(".." + Path.AltDirectorySeparatorChar) || Path.IsPathRooted(relative))
            {
                throw new ArgumentException($"Path '{path}' is outside of folder '{baseFolder}'.", nameof(path));
            }
            // The input path is returned unchanged, not its normalized full form.
            return path;
        }

        public string UpdateConfigurationFile(string relativePath, string configurationProperty, bool forceUpdate = false)
        {
            // Fills in the configuration id and user id from the current user context and forwards
            // to the overload that takes them.
            return UpdateConfigurationFile(relativePath, configurationProperty, _userInfoProvider.ConfigurationId, _userInfoProvider.CurrentUser.UserId, forceUpdate);
        }

        private void UpdateConfigurationFile(string sourceFileName, string configurationProperty, string configurationPropertyValue, Guid configurationId, Guid userId)
        {
            // Acts only when no source file is given but the property still has a value. It then
            // removes the first stored file record whose Name equals the property name, on behalf
            // of userId.
            if (string.IsNullOrEmpty(sourceFileName) && !string.IsNullOrEmpty(configurationPropertyValue))
            {
                try
                {
                    var file = _configurationFileRepository.GetConfigurationFiles(configurationId).FirstOrDefault(x => x.Name == configurationProperty);
                    if (file != null)
                    {
                        _configurationFileRepository.Delete(file.Id, userId);
                    }
                }
                catch (Exception ex)
                {
                    // The property name is logged as the file path and the exception is rethrown.
                    Logger.Error(ex, "Logging error of deleting configuration file {FilePath}", configurationProperty);
                    throw;
                }
            }
        }
    }
}
