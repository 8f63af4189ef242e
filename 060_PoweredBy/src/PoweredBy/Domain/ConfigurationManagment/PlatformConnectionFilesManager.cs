#nullable enable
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

namespace PoweredBy.Domain.ConfigurationManagment
{
    /// <summary>
    /// The files of platform connections (key files, service account JSON...): a file uploaded to
    /// the temporary folder is stored with its connection (IPlatformConnectionFileRepository), and
    /// is handed to a configuration that uses the connection, as a configuration file or as a file
    /// on disk for a connection test. The setting a file is for is its SettingPropertyName, a
    /// property of Configuration.
    /// </summary>
    public class PlatformConnectionFilesManager : IPlatformConnectionFilesManager
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(PlatformConnectionFilesManager));

        private readonly IStorageLocationManager _storageLocationManager;
        private readonly IPlatformConnectionFileRepository _platformConnectionFileRepository;
        private readonly IConfigurationFileRepository _configurationFileRepository;
        private readonly IConfigurationFilesManager _configurationFilesManager;
        private readonly IUserInfoProvider _userInfoProvider;

        public PlatformConnectionFilesManager(IStorageLocationManager storageLocationManager,
            IPlatformConnectionFileRepository platformConnectionFileRepository,
            IConfigurationFileRepository configurationFileRepository,
            IConfigurationFilesManager configurationFilesManager,
            IUserInfoProvider userInfoProvider)
        {
            _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            _platformConnectionFileRepository = platformConnectionFileRepository ?? throw new ArgumentNullException(nameof(platformConnectionFileRepository));
            _configurationFileRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
            _configurationFilesManager = configurationFilesManager ?? throw new ArgumentNullException(nameof(configurationFilesManager));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        }

        /// <summary>
        /// Writes the connection's file (decrypted with key) into the files folder of appFolderName
        /// and points the configuration's setting at it, so a connection test reads it there.
        /// A connection without a file changes nothing; the platform does not matter, since the
        /// file names its setting.
        /// </summary>
        public void SynchronizeConnectionFilesToTest(int connectionId, Configuration configuration, Guid customerId, string appFolderName, PlatformType platformType, string? key)
        {
            var file = _platformConnectionFileRepository.GetConnectionFileByConnectionId(connectionId, key!);
            if (file?.Data == null || string.IsNullOrEmpty(file.SettingPropertyName))
            {
                return;
            }

            var folder = _storageLocationManager.GetFilesFolder(customerId, appFolderName);
            Directory.CreateDirectory(folder);
            var path = EnsureInside(folder, Path.Combine(folder, file.SettingPropertyName));
            File.WriteAllBytes(path, file.Data);
            SetConfigurationProperty(configuration, file.SettingPropertyName, path);
        }

        /// <summary>
        /// Copies the files of the source and destination connections to the configuration's
        /// files (one per setting), so the migration gets them with the rest of its files.
        /// </summary>
        public void SynchronizeConnectionFiles(int sourceConnectionId, int destinationConnectionId, Guid configurationId)
        {
            var userId = _userInfoProvider.CurrentUser?.UserId ?? Guid.Empty;
            foreach (var connectionId in new[] { sourceConnectionId, destinationConnectionId })
            {
                var file = _platformConnectionFileRepository.GetConnectionFileByConnectionId(connectionId, null!);
                if (file?.Data == null || string.IsNullOrEmpty(file.SettingPropertyName))
                {
                    continue;
                }

                var stored = _configurationFileRepository.GetConfigurationFile(configurationId, file.SettingPropertyName);
                if (stored == null)
                {
                    _configurationFileRepository.Insert(new ConfigurationFile
                    {
                        ConfigurationId = configurationId,
                        Name = file.SettingPropertyName,
                        Data = file.Data
                    }, userId);
                }
                else if (stored.Data == null || !stored.Data.SequenceEqual(file.Data))
                {
                    stored.Data = file.Data;
                    _configurationFileRepository.Update(stored, userId);
                }
            }
        }

        public void PreparingMigrationFilesData(StartMigrationData data, Configuration configuration)
        {
            _configurationFilesManager.PreparingMigrationFilesData(data, configuration);
        }

        public void BuildMigrationPath(StartMigrationData data, Configuration configuration, out string rootFolder, out string temporaryConfigurationPath)
        {
            _configurationFilesManager.BuildMigrationPath(data, configuration, out rootFolder, out temporaryConfigurationPath);
        }

        /// <summary>
        /// Stores the uploaded file (a path in the temporary folder, or a full path) as the
        /// connection's file for configPropertyName; an unchanged file is not written again unless
        /// forceUpdate. An empty path removes the connection's file for that setting. Returns the
        /// full path of the file read, or the path given when there is nothing to read.
        /// </summary>
        public string? UpdatePlatformConnectionFile(string relativePath, int platformConnectionId, string configPropertyName, bool forceUpdate = false)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                RemovePlatformConnectionFile(platformConnectionId, configPropertyName);
                return relativePath;
            }

            var sourcePath = GetUploadedPath(relativePath);
            if (!File.Exists(sourcePath))
            {
                Logger.Debug("Connection file {FilePath} for {Property} is not on disk; the stored file is kept", relativePath, configPropertyName);
                return relativePath;
            }

            var data = File.ReadAllBytes(sourcePath);
            var stored = _platformConnectionFileRepository.GetConnectionFileByConnectionId(platformConnectionId, null!);
            if (stored == null)
            {
                _platformConnectionFileRepository.Insert(new PlatformConnectionFile
                {
                    ConnectionId = platformConnectionId,
                    Name = Path.GetFileName(sourcePath),
                    SettingPropertyName = configPropertyName,
                    Data = data
                });
            }
            else if (forceUpdate || stored.Data == null || !stored.Data.SequenceEqual(data) || stored.SettingPropertyName != configPropertyName)
            {
                stored.Name = Path.GetFileName(sourcePath);
                stored.SettingPropertyName = configPropertyName;
                stored.Data = data;
                _platformConnectionFileRepository.Update(stored);
            }

            return sourcePath;
        }

        /// <summary>As UpdatePlatformConnectionFile for a service account JSON key; returns what it holds.</summary>
        public ParsedJsonFileParams? UpdatePlatformConnectionFileJson(string relativePath, int platformConnectionId, string configPropertyName, bool forceUpdate = false)
        {
            var parsed = GetParsedJsonFileDataParams(relativePath);
            UpdatePlatformConnectionFile(relativePath, platformConnectionId, configPropertyName, forceUpdate);
            return parsed;
        }

        public void RemovePlatformConnectionFile(int platformConnectionId, string configPropertyName)
        {
            var stored = _platformConnectionFileRepository.GetConnectionFileByConnectionId(platformConnectionId, null!);
            if (stored != null && (string.IsNullOrEmpty(configPropertyName) || stored.SettingPropertyName == configPropertyName))
            {
                _platformConnectionFileRepository.Delete(stored.Id);
            }
        }

        /// <summary>
        /// The client e-mail and private key of an uploaded service account JSON file, with its
        /// file name; null when there is no such file or it is no JSON.
        /// </summary>
        public ParsedJsonFileParams? GetParsedJsonFileDataParams(string? relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return null;
            }

            var path = GetUploadedPath(relativePath!);
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                var parsed = JsonConvert.DeserializeObject<ParsedJsonFileParams>(File.ReadAllText(path));
                if (parsed != null)
                {
                    parsed.FileName = Path.GetFileName(path);
                }
                return parsed;
            }
            catch (JsonException ex)
            {
                Logger.Warn(ex, "Uploaded file {FilePath} is not a JSON key file", relativePath);
                return null;
            }
        }

        public FileInfo GetUploadedPlatformConnectionFileInfo(string platformConnectionFileRelativePath)
        {
            return new FileInfo(GetUploadedPath(platformConnectionFileRelativePath));
        }

        public long? GetConnectionFileSize(int connectionId)
        {
            return _platformConnectionFileRepository.GetConnectionFileSize(connectionId);
        }

        private string GetUploadedPath(string relativePath)
        {
            if (Path.IsPathRooted(relativePath))
            {
                return relativePath;
            }
            var uploadFolder = _storageLocationManager.GetTempFolder(false);
            return EnsureInside(uploadFolder, Path.Combine(uploadFolder, relativePath));
        }

        private static void SetConfigurationProperty(Configuration configuration, string propertyName, string value)
        {
            var property = typeof(Configuration).GetProperty(propertyName);
            if (property == null || property.PropertyType != typeof(string))
            {
                Logger.Warn("Connection file setting {Property} is no text setting of the configuration", propertyName);
                return;
            }
            property.SetValue(configuration, value);
        }

        private static string EnsureInside(string baseFolder, string path)
        {
            var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            var relative = FrameworkExtensions.GetRelativePath(fullBase, Path.GetFullPath(path));
            if (relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar) || relative.StartsWith(".." + Path.AltDirectorySeparatorChar) || Path.IsPathRooted(relative))
            {
                throw new ArgumentException($"Path '{path}' is outside of folder '{baseFolder}'.", nameof(path));
            }
            return path;
        }
    }
}
