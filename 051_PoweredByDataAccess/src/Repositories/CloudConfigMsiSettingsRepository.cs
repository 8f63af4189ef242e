/*
 * Looks up, stores and loads the MSI settings of cloud-config files through stored procedures,
 * using the query helpers of the base class. A file id is found from the project, version, name
 * and service URL. Settings are stored per file id and loaded back by that id. Parameter names are
 * spelled out so they match the procedure parameters.
 */
using mireza.Common;
using Dapper;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;

namespace PoweredBy.DataAccess.Repositories
{
    public class CloudConfigMsiSettingsRepository : BaseQueryRepository, ICloudConfigMsiSettingsRepository
    {
        const string INSERT_SP = "InsertCloudConfigMsiSettings";
        const string GET_FILEID_SP = "GetCloudConfigMsiFileId";
        const string GET_MSI_FILE_SETTINGS_SP = "GetCloudConfigMsiFileSettings";

        public CloudConfigMsiSettingsRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) :
                   base(connectionFactory, retryExecuter)
        {
        }

        public Guid? GetFileId(Guid projectId, string version, string name, string serviceUrl)
        {
            // The four values together identify the file, so a change in any one of them gives a
            // different lookup.
            var query = new { ProjectId = projectId, Version = version, Name = name, ServiceUrl = serviceUrl };
            return ExecuteSingleQueryInternal<Guid?>(GET_FILEID_SP, null, query, System.Data.CommandType.StoredProcedure);
        }

        public void Insert(CloudConfigMsiSettingsEntry entry)
        {
            // Every property of the entry, the file id included, is copied into a named parameter.
            var query = new { ProjectId = entry.ProjectId, FileId = entry.FileId, Version = entry.Version, Name = entry.Name, ServiceUrl = entry.ServiceUrl, MsiFilePath = entry.MsiFilePath };
            ExecuteQuery(INSERT_SP, null, query, System.Data.CommandType.StoredProcedure);
        }

        public CloudConfigMsiSettingsEntry GetFileMsiSettings(Guid fileId)
        {
            var query = new { FileId = fileId };

            return ExecuteSingleQueryInternal<CloudConfigMsiSettingsEntry>(GET_MSI_FILE_SETTINGS_SP, null, query, System.Data.CommandType.StoredProcedure);
        }
    }
}
