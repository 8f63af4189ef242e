/*
 * Stores and loads configuration files in PostgreSQL through named database functions,
 * transforming each file's Data on the way in with StringUtil.En and on the way out with
 * StringUtil.De. Both directions build the same key from the instance id, the configuration id and
 * the file name, so Data can only be read back if neither the name nor the configuration id has
 * changed since it was written. Writes either run through the base class's ExecuteFunction or, in
 * the overloads that take a connection and transaction, run directly with Dapper inside the
 * caller's transaction. Audited deletion needs a user id.
 */
using Dapper;

using mireza.Common;

using PoweredBy.Common.Configuration;
using PoweredBy.Common.Migration;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

using System;
using System.Collections.Generic;
using System.Data;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class ConfigurationFileRepositoryPostgre : AuditingRepositoryPostgre<ConfigurationFile, int>, IConfigurationFileRepository
{
    private const string GET_CONFIGURATION_FILE_SP = "GetConfigurationFile";

    /// <summary>
    /// The same function name is passed twice, so listing by configuration and lookup by id both go
    /// through "GetConfigurationFiles".
    /// </summary>
    public ConfigurationFileRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
        : base(connectionFactory, retryExecuter, "GetConfigurationFiles", "GetConfigurationFiles", "InsertConfigurationFile", "DeleteConfigurationFile", "UpdateConfigurationFile")
    {
    }

    public IEnumerable<ConfigurationFile> GetConfigurationFiles(Guid configurationId)
    {
        // A null Id together with the ConfigurationId makes the shared lookup function return
        // every file of that configuration.
        var configurationFiles = GetList<ConfigurationFile>(_getByIdSp, new { Id = (int?)null, ConfigurationId = configurationId });
        DecryptData(configurationFiles);
        return configurationFiles;
    }

    /// <summary>
    /// Replaces entity.Data in place, so the caller's object holds the transformed value after any
    /// insert or update. The key is plain concatenation: instance id "A", configuration id G and
    /// name "app.json" give "A" + G.ToString() + "app.json". If there is no instance id, Data is
    /// stored unchanged.
    /// </summary>
    static void EncryptData(ConfigurationFile entity)
    {
        var instanceId = InstanceHelper.GetInstanceId();
        if (instanceId != null)
        {
            entity.Data = StringUtil.En(entity.Data, instanceId + entity.ConfigurationId.ToString() + entity.Name);
        }
    }

    static void DecryptData(ConfigurationFile configurationFile)
    {
        DecryptData(new[] { configurationFile });
    }

    /// <summary>
    /// Each file is handled on its own: if StringUtil.De throws for one, that file keeps its stored
    /// Data and the loop goes on. With no instance id, nothing is transformed, which matches what
    /// EncryptData stored.
    /// </summary>
    static void DecryptData(IEnumerable<ConfigurationFile> configurationFiles)
    {
        var instanceId = InstanceHelper.GetInstanceId();
        if (instanceId != null)
        {
            foreach (var configurationFile in configurationFiles)
            {
                try
                {
                    configurationFile.Data = StringUtil.De(configurationFile.Data, instanceId + configurationFile.ConfigurationId.ToString() + configurationFile.Name);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    public override void Insert(ConfigurationFile entity, Guid userId)
    {
        EncryptData(entity);
        ExecuteFunction(_insertSp, new { entity.ConfigurationId, entity.Name, entity.Data, UserId = userId, EntryDate = DateTime.UtcNow });
    }

    public override void Update(ConfigurationFile entity, Guid userId)
    {
        EncryptData(entity);
        ExecuteFunction(_updateSp, new { entity.Id, entity.ConfigurationId, entity.Name, entity.Data, UserId = userId, EntryDate = DateTime.UtcNow });
    }

    public void Insert(ConfigurationFile entity, Guid userId, bool skipUpdateConfigurationFields)
    {
        EncryptData(entity);
        // Same as the audited insert, plus the skipUpdateConfigurationFields flag handed to the
        // insert function.
        ExecuteFunction(_insertSp, new { entity.ConfigurationId, entity.Name, entity.Data, UserId = userId, EntryDate = DateTime.UtcNow, skipUpdateConfigurationFields});
    }

    public ConfigurationFile? GetConfigurationFile(Guid configurationId, string name)
    {
        var configurationFile = Get(GET_CONFIGURATION_FILE_SP, new { ConfigurationId = configurationId, Name = name });
        DecryptData(configurationFile);
        return configurationFile;
    }

    /// <summary>
    /// Runs inside the caller's connection and transaction, and copies the id returned by the
    /// insert function into entity.Id. This is the only insert that sets Id.
    /// </summary>
    public void Insert(ConfigurationFile entity, Guid userId, IDbConnection connection, IDbTransaction transaction, bool skipUpdateConfigurationFields = true)
    {
        EncryptData(entity);
        var parameters = new { entity.ConfigurationId, entity.Name, entity.Data, UserId = userId, EntryDate = DateTime.UtcNow, skipUpdateConfigurationFields };
        var queryToExecute = QueryToExecuteFunctionWithReturnedValue(_insertSp, parameters);

        entity.Id = connection.ExecuteScalar<int>(queryToExecute, parameters, transaction);
    }

    public void Update(ConfigurationFile entity, Guid userId, IDbConnection connection, IDbTransaction transaction)
    {
        // Data is transformed here as well, so an entity saved twice without resetting Data is
        // transformed twice.
        EncryptData(entity);
        var parameters = new { entity.Id, entity.ConfigurationId, entity.Name, entity.Data, UserId = userId, EntryDate = DateTime.UtcNow };
        var queryToExecute = QueryToExecuteFunction(_updateSp, parameters);

        connection.Execute(queryToExecute, parameters, transaction);
    }

    public override void Delete(int id, Guid userId)
    {
        ExecuteFunction(_deleteSp, new { UserId = userId, EntryDate = DateTime.UtcNow, Id = id });
    }

    /// <summary>
    /// Only the audited overload that takes a user id can delete.
    /// </summary>
    public override void Delete(int id)
    {
        throw new NotSupportedException();
    }
}
