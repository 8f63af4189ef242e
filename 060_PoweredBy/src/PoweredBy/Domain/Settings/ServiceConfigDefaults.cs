/*
 * Builds the current primary and secondary service settings from one legacy service config by
 * copying matching fields across, so both shapes take the process limit and SSL validation from
 * the same source values.
 */
namespace PoweredBy.Domain.Settings
{
    using PoweredBy.MigrationInterface.Grpc;

    /// <summary>
    /// Maps a legacy <see cref="ServiceConfig"/> to the current <see cref="PrimaryServiceSettings"/> / <see cref="SecondaryServiceSettings"/> shapes.
    /// </summary>
    public static class ServiceConfigDefaults
    {
        public static PrimaryServiceSettings BuildPrimaryDefaults(ServiceConfig serviceConfig)
        {
            // Apart from AutoUpgradeOutdatedSecondaryServices, which is fixed to false here rather
            // than read from the legacy config, each primary field comes straight from one legacy
            // field, with the two limits cast to uint.
            return new PrimaryServiceSettings
            {
                AllocateMigrationItemsBusyFirst = serviceConfig.AllocateMigrationItemsBusyFirst,
                AutoUpgradeOutdatedSecondaryServices = false,
                MaxConcurrentBatches = (uint)serviceConfig.MaxCompleteMigrations,
                MaxMigrationProcessesPerService = (uint)serviceConfig.MaxUsersPerNode,
                RedisLocation = serviceConfig.RedisLocation,
                RunSecondaryService = serviceConfig.RunSecondaryService,
                ValidateSslCerts = serviceConfig.ValidateSslCerts,
            };
        }

        public static SecondaryServiceSettings BuildSecondaryDefaults(ServiceConfig serviceConfig)
        {
            // Secondary defaults take only the per-service process limit and SSL validation, from
            // the same legacy fields the primary builder uses, so both built from one config agree
            // on them.
            return new SecondaryServiceSettings
            {
                MaxMigrationProcessesPerService = (uint)serviceConfig.MaxUsersPerNode,
                ValidateSslCerts = serviceConfig.ValidateSslCerts,
            };
        }
    }
}
