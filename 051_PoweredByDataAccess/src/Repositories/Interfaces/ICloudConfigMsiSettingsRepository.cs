/*
 * Contract for storing MSI file settings, finding a file id by its identifying values, and loading
 * settings by file id.
 */
using PoweredBy.DataAccess.Models;
using System;

namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface ICloudConfigMsiSettingsRepository
    {
        void Insert(CloudConfigMsiSettingsEntry entry);
        Guid? GetFileId(Guid projectId, string version, string name, string serviceUrl);

        CloudConfigMsiSettingsEntry GetFileMsiSettings(Guid fileId);
    }
}
