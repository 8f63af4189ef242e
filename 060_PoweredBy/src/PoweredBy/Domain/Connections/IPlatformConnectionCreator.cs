using mireza.Migration.Core;

using PoweredBy.Domain.ConfigurationModels.Connections;

namespace PoweredBy.Domain.Connections
{
    /// <summary>
    /// Creates platform connections containing unencrypted connection details
    /// </summary>
    public interface IPlatformConnectionCreator
    {
        /// <summary>
        /// Creates a source connection for migration, Not import connection to be uploaded to migration platform.
        /// Takes params in the legacy model consumed by the old xml configuration uploader
        /// from the Client side.
        /// </summary>
        int CreateSourceConnectionFromLegacyModel(string connectionName,
            MigrationPlatformExport sourcePlatformType,
            ConnectionsDetailsBase sourceConnectionDetails);

        /// <summary>
        /// Creates a destination connection for migration, Not import connection to be uploaded to migration platform.
        /// Takes params in the legacy model consumed by the old xml configuration uploader
        /// from the Client side.
        /// </summary>
        int CreateDestinationConnectionFromLegacyModel(string connectionName,
            MigrationPlatformImport destinationPlatformType,
            ConnectionsDetailsBase destinationConnectionDetails);
    }
}
