using Npgsql;
using mireza.Common;
using mireza.Migration.Core.SqlDatabase.Interfaces;
using mireza.Migration.Core.SqlDatabase.Models;

namespace mireza.Migration.Core.SqlDatabase.Models
{
    /// <summary>
    /// Authentication data kept for a platform connection (OAuth tokens, PKCE state ...), one row
    /// per connection and identifier, for one installation (InstanceId).
    /// </summary>
    public class AuthDataEntry
    {
        public int ConnectionId { get; set; }
        public string Identifier { get; set; }
        public string Data { get; set; }
        public string InstanceId { get; set; }
        public DateTime UpdatedOn { get; set; }
    }
}

namespace mireza.Migration.Core.SqlDatabase.Interfaces
{
    /// <summary>Builds the repositories of the platform database for a connection string.</summary>
    public interface IRepositoryFactory
    {
        IAuthDataRepository BuildAuthDataRepository(string connectionString, string instanceId);

        IDomainFailedItemRetryRepository BuildDomainFailedItemRetryRepository(string connectionString, string importDomain);
    }

    /// <summary>The failed items of a domain's migrations that a retry run takes up again.</summary>
    public interface IDomainFailedItemRetryRepository
    {
        /// <summary>Per user of that configuration, the item types that have failed items to retry.</summary>
        IReadOnlyDictionary<string, ISet<MessageType>> GetFailedItemTypesByUser(Guid configurationId);
    }

    /// <summary>The authentication data of the platform connections.</summary>
    public interface IAuthDataRepository
    {
        void InsertOrUpdate(AuthDataEntry entry);

        AuthDataEntry Get(int connectionId, string identifier);

        void Delete(int connectionId, string identifier);

        void Delete(int connectionId);
    }
}

namespace mireza.Migration.Core.SqlDatabase.Repositories.Postgre
{
    /// <summary>Repositories of the platform's PostgreSQL database.</summary>
    public class RepositoryFactory : IRepositoryFactory
    {
        public IAuthDataRepository BuildAuthDataRepository(string connectionString, string instanceId)
        {
            return new AuthDataRepositoryPostgre(connectionString, instanceId);
        }

        public IDomainFailedItemRetryRepository BuildDomainFailedItemRetryRepository(string connectionString, string importDomain)
        {
            return new DomainFailedItemRetryRepository(importDomain);
        }
    }

    /// <summary>
    /// Reads the central failed items that the workers keep per user in the domain's failed item
    /// folder of a configuration (FailedItemManager.UpdateCentralFailedItems writes them).
    /// </summary>
    public class DomainFailedItemRetryRepository : IDomainFailedItemRetryRepository
    {
        private readonly string _importDomain;

        public DomainFailedItemRetryRepository(string importDomain)
        {
            _importDomain = importDomain;
        }

        public IReadOnlyDictionary<string, ISet<MessageType>> GetFailedItemTypesByUser(Guid configurationId)
        {
            var storage = new FolderContext(StorageLocation.CommonApplicationData, null);
            var folder = storage.GetDomainFailedItemFolder(_importDomain, configurationId.ToString());
            var pattern = string.Format(DatabaseParams.DOMAIN_CONFIGURATION_FAILED_ITEM_SQLITE_FILE_NAME_FORMAT, "*");
            var result = new Dictionary<string, ISet<MessageType>>();
            if (!Directory.Exists(folder)) return result;

            foreach (var file in Directory.GetFiles(folder, pattern))
            {
                var name = Path.GetFileName(file);
                var userId = name.Substring(pattern.IndexOf('*'), name.Length - (pattern.Length - 1));
                var connectionString = storage.Database.GetCentralFailedItemsConnectionString(_importDomain, userId, configurationId.ToString());
                var dbAccess = new DbAccess(CmtDbType.Sqlite, connectionString, configurationId.ToString(), typeof(CentralFailedItemRetry), true, false);
                result[userId] = new HashSet<MessageType>(dbAccess.GetObjectsDeferred<CentralFailedItemRetry>().Select(item => item.MigrationItemType));
            }

            return result;
        }
    }

    /// <summary>
    /// Table "AuthData" of the platform database; the table is made on first use. Every statement
    /// takes its values as parameters.
    /// </summary>
    public class AuthDataRepositoryPostgre : IAuthDataRepository
    {
        private const string CreateTable =
            "CREATE TABLE IF NOT EXISTS \"AuthData\" (" +
            "\"InstanceId\" text NOT NULL, \"ConnectionId\" integer NOT NULL, \"Identifier\" text NOT NULL, " +
            "\"Data\" text, \"UpdatedOn\" timestamp NOT NULL, " +
            "PRIMARY KEY (\"InstanceId\", \"ConnectionId\", \"Identifier\"));";

        private readonly string connectionString;
        private readonly string instanceId;
        private bool tableChecked;

        public AuthDataRepositoryPostgre(string connectionString, string instanceId)
        {
            this.connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            this.instanceId = instanceId ?? string.Empty;
        }

        public void InsertOrUpdate(AuthDataEntry entry)
        {
            if (entry == null) throw new ArgumentNullException(nameof(entry));
            Execute(
                "INSERT INTO \"AuthData\" (\"InstanceId\", \"ConnectionId\", \"Identifier\", \"Data\", \"UpdatedOn\") " +
                "VALUES (@InstanceId, @ConnectionId, @Identifier, @Data, @UpdatedOn) " +
                "ON CONFLICT (\"InstanceId\", \"ConnectionId\", \"Identifier\") DO UPDATE SET \"Data\" = EXCLUDED.\"Data\", \"UpdatedOn\" = EXCLUDED.\"UpdatedOn\";",
                cmd =>
                {
                    cmd.Parameters.AddWithValue("ConnectionId", entry.ConnectionId);
                    cmd.Parameters.AddWithValue("Identifier", entry.Identifier ?? string.Empty);
                    cmd.Parameters.AddWithValue("Data", (object)entry.Data ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("UpdatedOn", DateTime.UtcNow);
                });
        }

        public AuthDataEntry Get(int connectionId, string identifier)
        {
            AuthDataEntry result = null;
            Execute(
                "SELECT \"Data\", \"UpdatedOn\" FROM \"AuthData\" WHERE \"InstanceId\" = @InstanceId AND \"ConnectionId\" = @ConnectionId AND \"Identifier\" = @Identifier;",
                cmd =>
                {
                    cmd.Parameters.AddWithValue("ConnectionId", connectionId);
                    cmd.Parameters.AddWithValue("Identifier", identifier ?? string.Empty);
                },
                cmd =>
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            result = new AuthDataEntry
                            {
                                ConnectionId = connectionId,
                                Identifier = identifier,
                                InstanceId = instanceId,
                                Data = reader.IsDBNull(0) ? null : reader.GetString(0),
                                UpdatedOn = reader.GetDateTime(1)
                            };
                        }
                    }
                });
            return result;
        }

        public void Delete(int connectionId, string identifier)
        {
            Execute(
                "DELETE FROM \"AuthData\" WHERE \"InstanceId\" = @InstanceId AND \"ConnectionId\" = @ConnectionId AND \"Identifier\" = @Identifier;",
                cmd =>
                {
                    cmd.Parameters.AddWithValue("ConnectionId", connectionId);
                    cmd.Parameters.AddWithValue("Identifier", identifier ?? string.Empty);
                });
        }

        public void Delete(int connectionId)
        {
            Execute(
                "DELETE FROM \"AuthData\" WHERE \"InstanceId\" = @InstanceId AND \"ConnectionId\" = @ConnectionId;",
                cmd => cmd.Parameters.AddWithValue("ConnectionId", connectionId));
        }

        private void Execute(string sql, Action<NpgsqlCommand> addParameters, Action<NpgsqlCommand> run = null)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                if (!tableChecked)
                {
                    using (var create = new NpgsqlCommand(CreateTable, connection))
                    {
                        create.ExecuteNonQuery();
                    }
                    tableChecked = true;
                }

                using (var cmd = new NpgsqlCommand(sql, connection))
                {
                    cmd.Parameters.AddWithValue("InstanceId", instanceId);
                    addParameters(cmd);
                    if (run != null)
                    {
                        run(cmd);
                    }
                    else
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
