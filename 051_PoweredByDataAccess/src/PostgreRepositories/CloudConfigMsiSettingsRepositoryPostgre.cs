using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    /// <summary>
    /// The Cloud Config installers built per project (M14, CloudConfigBuildManager), kept in the
    /// platform database through the functions of the same names as CloudConfigMsiSettingsRepository's procedures.
    /// </summary>
    public class CloudConfigMsiSettingsRepositoryPostgre : BaseQueryRepositoryPostgre, ICloudConfigMsiSettingsRepository
    {
        public CloudConfigMsiSettingsRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter)
        {
        }

        public Guid? GetFileId(Guid projectId, string version, string name, string serviceUrl)
        {
            return ExecuteScalarFunctionInternal<Guid?>("GetCloudConfigMsiFileId", new { ProjectId = projectId, Version = version, Name = name, ServiceUrl = serviceUrl });
        }

        public void Insert(CloudConfigMsiSettingsEntry entry)
        {
            ExecuteFunction("InsertCloudConfigMsiSettings", new { entry.ProjectId, entry.FileId, entry.Version, entry.Name, entry.ServiceUrl, entry.MsiFilePath });
        }

        public CloudConfigMsiSettingsEntry GetFileMsiSettings(Guid fileId)
        {
            return ExecuteSingleFunctionInternal<CloudConfigMsiSettingsEntry>("GetCloudConfigMsiFileSettings", new { FileId = fileId });
        }
    }
}
