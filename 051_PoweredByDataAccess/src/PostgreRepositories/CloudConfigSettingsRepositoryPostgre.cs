using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;

namespace PoweredBy.DataAccess.PostgreRepositories;

/// <summary>
/// The Cloud Config switches of each project on PostgreSQL (the PostgreSQL twin of
/// CloudConfigSettingsRepository): every project reads as a row, with both switches off until
/// they are set; Insert and Update both keep one row per project.
/// </summary>
public class CloudConfigSettingsRepositoryPostgre : RepositoryPostgre<CloudConfigSettingsEntry, int>, ICloudConfigSettingsRepository
{
    public CloudConfigSettingsRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) :
        base(connectionFactory, retryExecuter, "GetCloudConfigSettingsItem", "GetCloudConfigSettingsItems", "UpdateCloudConfigSettingsItem", "", "UpdateCloudConfigSettingsItem")
    {
    }

    public CloudConfigSettingsEntry GetByProjectId(Guid projectId)
    {
        return ExecuteSingleFunctionInternal<CloudConfigSettingsEntry>(_getByIdSp, new { p_ProjectId = projectId });
    }

    public List<CloudConfigSettingsEntry> GetAll(List<Guid> projectIds)
    {
        return ExecuteListFunctionInternal<CloudConfigSettingsEntry>(_getAllSp, new { p_ProjectIds = projectIds.ToArray() }).ToList();
    }

    public void Update(Guid projectId, bool enabledCloudConfig, bool enabledForceMigration)
    {
        ExecuteFunction(_updateSp, new { p_ProjectId = projectId, p_EnabledCloudConfig = enabledCloudConfig, p_EnabledForceMigration = enabledForceMigration });
    }

    public void Insert(Guid projectId, bool enabledCloudConfig, bool enabledForceMigration)
    {
        ExecuteFunction(_insertSp, new { p_ProjectId = projectId, p_EnabledCloudConfig = enabledCloudConfig, p_EnabledForceMigration = enabledForceMigration });
    }
}
