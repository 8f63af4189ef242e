using System;
using System.Data;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories
{
    public partial class ConfigurationRepository
    {
        private const string CHECK_IF_CONFIGURATION_NAME_EXISTS_FOR_PROJECT = "CheckIfConfigurationNameExistsForProject";

        /// <summary>
        /// The interface's form: updates and stamps the change date.
        /// </summary>
        public void Update(ConfigurationEntry entity, Guid userId)
        {
            Update(entity, userId, true);
        }

        public bool CheckIfConfigurationNameExistsForProject(Guid projectId, string configurationName)
        {
            return ExecuteSingleQueryInternal<bool>(CHECK_IF_CONFIGURATION_NAME_EXISTS_FOR_PROJECT, null,
                new { ProjectId = projectId, ConfigurationName = configurationName },
                CommandType.StoredProcedure);
        }
    }
}
