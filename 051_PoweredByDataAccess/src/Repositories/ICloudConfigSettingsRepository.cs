/*
 * Contract for per-project cloud-config settings: lookup by one project or many, plus insert and
 * update of the two flags.
 */
using PoweredBy.DataAccess.Models;
using System;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Repositories
{
    public interface ICloudConfigSettingsRepository : IRepository<CloudConfigSettingsEntry, int>
    {
        CloudConfigSettingsEntry GetByProjectId(Guid projectId);
        List<CloudConfigSettingsEntry> GetAll(List<Guid> projectIds);
        void Update(Guid projectId, bool enabledCloudConfig, bool enabledForceMigration);
        void Insert(Guid projectId, bool enabledCloudConfig, bool enabledForceMigration);
    }
}
