/*
 * Carries the settings DbContext needs to choose and name databases. The second constructor lets
 * callers supply them without a Configuration. The first maps ApplicationName to DatabaseName and
 * ImportDomain to DomainDatabase, and copies the rest by name.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class DbContextInitializeParams
    {
        public DbContextInitializeParams(Configuration config)
        : this(config.ApplicationName, config.ImportDomain, config.DatabasePlatform, config.SqlConnectionString, config.UseHybridDb, config.StorageContext, config.EncryptSecureData)
        {
        }
        public DbContextInitializeParams(string database, string domainDatabase, DatabasePlatform platform, string sqlConnectionString, bool useHybridDb, FolderContext folderContext, bool encryptSecureData)
        {
            DatabaseName = database;
            DomainDatabase = domainDatabase;
            DatabasePlatform = platform;
            SqlConnectionString = sqlConnectionString;
            UseHybridDb = useHybridDb;
            FolderContext = folderContext;
            EncryptSecureData = encryptSecureData;
        }

        public string DatabaseName { get; set; }

        public string DomainDatabase { get; set; }

        public DatabasePlatform DatabasePlatform { get; set; }

        public string SqlConnectionString { get; set; }

        public bool UseHybridDb { get; set; }
        public FolderContext FolderContext { get; set; }

        /// <summary>
        /// DbContext passes this on only to the SecureData connection string.
        /// </summary>
        public bool EncryptSecureData { get; set; }
    }
}
