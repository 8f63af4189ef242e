using mireza.Migration.Core;

namespace PoweredBy.SlaveService
{
    /// <summary>
    /// A configuration made ready for a worker to migrate: the configuration itself, the path it was
    /// saved to, and whether it is a power edition (Google export) migration.
    /// </summary>
    public class MigrationObject
    {
        public Configuration Configuration { get; private set; }

        public string MigrationPath { get; private set; }

        public bool IsPowerEditionMigration { get; private set; }

        public void SetConfiguration(Configuration configuration) => this.Configuration = configuration;

        public void SetMigrationPath(string migrationPath) => this.MigrationPath = migrationPath;

        public void SetIsPowerEditionMigration(bool isPowerEditionMigration) => this.IsPowerEditionMigration = isPowerEditionMigration;
    }
}
