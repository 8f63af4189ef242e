/*
 * Audited storage of files attached to a configuration, keyed by int. Files are found by
 * configuration id alone, or by configuration id and file name.
 */
using System.Data;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IConfigurationFileRepository : IAuditRepository<ConfigurationFile, int>
{
    IEnumerable<ConfigurationFile> GetConfigurationFiles(Guid configurationId);
    void Insert(ConfigurationFile entity, Guid userId, bool skipUpdateConfigurationFields);
    /// <summary>
    /// This overload runs in the caller's connection and transaction, and it skips the
    /// configuration-field update unless false is passed.
    /// </summary>
    void Insert(ConfigurationFile entity, Guid userId, IDbConnection connection, IDbTransaction transaction, bool skipUpdateConfigurationFields = true);
    void Update(ConfigurationFile entity, Guid userId, IDbConnection connection, IDbTransaction transaction);
    ConfigurationFile GetConfigurationFile(Guid configurationId, string name);
}
