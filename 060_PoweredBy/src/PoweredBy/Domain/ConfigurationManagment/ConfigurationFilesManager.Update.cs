using PoweredBy.DataAccess.Models;

namespace PoweredBy.Domain.ConfigurationManagment
{
    public partial class ConfigurationFilesManager
    {
        /// <summary>
        /// Stores the file at relativePath (a path under the upload temp folder, or a full path)
        /// as the configuration's file named configurationProperty and returns the full path of
        /// that file, which the caller keeps in its setting. An empty path removes the stored
        /// file. A path that names no file on disk is an already stored value and comes back
        /// unchanged. Without forceUpdate, a stored file with the same bytes is not written again.
        /// </summary>
        public string UpdateConfigurationFile(string relativePath, string configurationProperty, Guid configurationId, Guid userId, bool forceUpdate = false)
        {
            var storedFile = _configurationFileRepository.GetConfigurationFile(configurationId, configurationProperty);

            if (string.IsNullOrEmpty(relativePath))
            {
                UpdateConfigurationFile(relativePath, configurationProperty, storedFile?.Name, configurationId, userId);
                return relativePath;
            }

            var sourcePath = relativePath;
            if (!Path.IsPathRooted(relativePath))
            {
                var uploadFolder = _storageLocationManager.GetTempFolder(false);
                sourcePath = EnsureInsideFolder(uploadFolder, Path.Combine(uploadFolder, relativePath));
            }

            if (!File.Exists(sourcePath))
            {
                Logger.Debug("Configuration file {FilePath} for {Property} is not on disk; the stored value is kept", relativePath, configurationProperty);
                return relativePath;
            }

            var data = File.ReadAllBytes(sourcePath);
            try
            {
                if (storedFile == null)
                {
                    _configurationFileRepository.Insert(new ConfigurationFile
                    {
                        ConfigurationId = configurationId,
                        Name = configurationProperty,
                        Data = data
                    }, userId);
                }
                else if (forceUpdate || storedFile.Data == null || !storedFile.Data.SequenceEqual(data))
                {
                    storedFile.Data = data;
                    _configurationFileRepository.Update(storedFile, userId);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Logging error of saving configuration file {FilePath}", configurationProperty);
                throw;
            }

            return sourcePath;
        }
    }
}
