/*
 * Collects database connection settings from either the application Configuration or a
 * DbContextInitializeParams, and both paths go through one private constructor. In hybrid mode it
 * also derives a server-level connection string by clearing the catalog from the supplied one.
 */
using mireza.Common;
using System.Data.SqlClient;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Settings used to open the migration database
    /// </summary>
    internal sealed class DbContextSettings
    {
        /// <summary>
        /// Maps ApplicationName to DatabaseName and ImportDomain to DomainDatabase.
        /// </summary>
        public DbContextSettings(Configuration configuration)
            : this(configuration.ApplicationName, configuration.SqlConnectionString, configuration.DatabasePlatform, configuration.UseHybridDb, configuration.ImportDomain)
        {
        }

        public DbContextSettings(DbContextInitializeParams parameters)
            : this(parameters.DatabaseName, parameters.SqlConnectionString, parameters.DatabasePlatform, parameters.UseHybridDb, parameters.DomainDatabase)
        {
        }

        private DbContextSettings(string databaseName, string connectionString, DatabasePlatform databasePlatform, bool useHybridDb, string domainDatabase)
        {
            DatabaseName = databaseName;
            DatabasePlatform = databasePlatform;
            UseHybridDb = useHybridDb;
            DomainDatabase = domainDatabase;
            // Without hybrid mode ServerConnectionString stays null, and the passed connection
            // string is kept nowhere.
            if (useHybridDb)
            {
                ServerConnectionString = WithInitialCatalog(connectionString, string.Empty);
            }
        }

        public bool UseHybridDb { get; set; }

        public string DatabaseName { get; set; }

        public string ServerConnectionString { get; set; }

        public DatabasePlatform DatabasePlatform { get; set; }

        public string DomainDatabase { get; set; }

        /// <summary>
        /// Reads UseHybridDb live, so changing it later flips IsHybrid without recomputing
        /// ServerConnectionString.
        /// </summary>
        public bool IsHybrid
        {
            get { return UseHybridDb; }
        }

        public static string WithInitialCatalog(string connectionString, string initialCatalog)
        {
            // Parses the string, replaces the catalog and re-serializes it; a malformed string
            // throws ArgumentException.
            return new SqlConnectionStringBuilder(connectionString) { InitialCatalog = initialCatalog }.ToString();
        }
    }
}
