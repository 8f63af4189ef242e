/*
 * Holds the import settings that GoogleAppsImportAdvanced inherits: timeout, batch size, retry
 * count, a request flag and the migration platform. Its ints read 0 until assigned.
 * MigrationPlatform shares the MigrationPlatformImport key with GoogleAppsImport.
 */
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    using PoweredBy.Domain.Attributes;

    public class GoogleImportAdvanced
    {
        #region region auth and directory
        [ConfigurationMap("GMailTimeout")]
        public int Timeout { get; set; }

        [ConfigurationMap("GMailMaxBatchCount")]
        public int MaximumBatchCount { get; set; }

        [ConfigurationMap("GMailRetryCount")]
        public int RetryCount { get; set; }

        /// <summary>
        /// The property name ModifyRequest differs from its key, GMailRemoveExpect100, so search by
        /// the key string.
        /// </summary>
        [ConfigurationMap("GMailRemoveExpect100")]
        public bool ModifyRequest { get; set; }

        [ConfigurationMap("MigrationPlatformImport")]
        public mireza.Migration.Core.MigrationPlatformImport MigrationPlatform { get; set; }

        #endregion region
    }
}
