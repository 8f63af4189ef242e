/*
 * Stores and reads ConfigurationFile rows through stored procedures with Dapper. Each file's Data
 * is passed through StringUtil.En before every insert or update, and through StringUtil.De after
 * every read. The key for both is InstanceHelper.GetInstanceId() followed by the ConfigurationId
 * string and the Name, so a row reads back only under the same instance, configuration and name it
 * was written with. When GetInstanceId returns null, Data is written and returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using mireza.Common;
using Dapper;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
    public class ConfigurationFileRepository : AuditingRepository<ConfigurationFile, int>, IConfigurationFileRepository
    {
        private const string GET_CONFIGURATION_FILE_SP = "GetConfigurationFile";

        public ConfigurationFileRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter, "GetConfigurationFiles", "GetConfigurationFiles", "InsertConfigurationFile", "DeleteConfigurationFile", "UpdateConfigurationFile")
        {
        }

        public IEnumerable<ConfigurationFile> GetConfigurationFiles(Guid configurationId)
        {
            using (IDbConnection cn = _connectionFactory.CreateConnection())
            {
                cn.Open();
                // Runs _getByIdSp from the base constructor, here "GetConfigurationFiles",
                // filtered by configurationId. ToList materialises the rows before the connection
                // closes and before DecryptData changes them.
                var result = cn.Query<ConfigurationFile>(_getByIdSp, new { configurationId }, commandType: CommandType.StoredProcedure).ToList();
                DecryptData(result);
                return result;
            }
        }

        /// <summary>
        /// Replaces Data on the passed entity in place. A caller that keeps the entity after Insert
        /// or Update therefore holds the transformed value, and calling this twice applies
        /// StringUtil.En twice.
        /// </summary>
        private static void EncryptData(ConfigurationFile entity)
        {
            String instanceId = InstanceHelper.GetInstanceId();
            if (instanceId != null)
            {
                // For Name "a.xml" the key is the instance id, then the Guid in its default
                // ToString form, then "a.xml". Changing Name after storing therefore changes the
                // key.
                entity.Data = StringUtil.En(entity.Data, instanceId + entity.ConfigurationId.ToString() + entity.Name);
            }
        }   

        private static void DecryptData(ConfigurationFile configurationFile)
        {
            DecryptData(new[]{configurationFile});
        }

        private static void DecryptData(IEnumerable<ConfigurationFile> configurationFiles)
        {
            String instanceId = InstanceHelper.GetInstanceId();
            if (instanceId != null)
            {
                foreach (ConfigurationFile configurationFile in configurationFiles)
                {
                    // If StringUtil.De fails on a row, that row keeps its stored Data instead of
                    // failing the whole read.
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

        public new void Insert(ConfigurationFile entity, Guid userId)
        {
            EncryptData(entity);
            base.Insert(entity, userId);
        }

        public new void Update(ConfigurationFile entity, Guid userId)
        {
            EncryptData(entity);
            base.Update(entity, userId);
        }

        /// <summary>
        /// Opens its own connection, uses no transaction and forwards the flag to the
        /// connection-level Insert, which applies StringUtil.En.
        /// </summary>
        public void Insert(ConfigurationFile entity, Guid userId, bool skipUpdateConfigurationFields)
        {
            using (IDbConnection cn = _connectionFactory.CreateConnection())
            {
                cn.Open();
                Insert(entity, userId, cn, null, skipUpdateConfigurationFields);
            }
        }

        public ConfigurationFile GetConfigurationFile(Guid configurationId, string name)
        {
            using (IDbConnection cn = _connectionFactory.CreateConnection())
            {
                cn.Open();
                // SingleOrDefault yields null when no row matches. In DecryptData, that null
                // element's Data access throws inside the try and is swallowed, so null is
                // returned.
                var result = cn.Query<ConfigurationFile>(GET_CONFIGURATION_FILE_SP, new { configurationId, name }, commandType: CommandType.StoredProcedure).SingleOrDefault();
                DecryptData(result);
                return result;
            }
        }

        public void Insert(ConfigurationFile entity, Guid userId,
            IDbConnection connection, IDbTransaction transaction, bool skipUpdateConfigurationFields = true)
        {
            EncryptData(entity);

            // Sends only the listed fields, plus userId, the local DateTime.Now as Now, and the
            // flag. The procedure's scalar result is written back as the entity's new Id.
            int newId = connection.ExecuteScalar<int>((string)_insertSp,
                new { entity.Id, entity.ConfigurationId, entity.Name, entity.Data, userId, Now = DateTime.Now, skipUpdateConfigurationFields},
                transaction,
                commandType: CommandType.StoredProcedure);

            entity.Id = newId;
        }

        public new void Update(ConfigurationFile entity, Guid userId,
            IDbConnection connection, IDbTransaction transaction)
        {
            EncryptData(entity);
            // Unlike Insert, the parameters come from ExtendWithAudit(userId) applied to the
            // already transformed entity.
            connection.Execute((string)_updateSp,
               entity.ExtendWithAudit(userId),
               transaction,
               commandType: CommandType.StoredProcedure);
        }
    }
}
