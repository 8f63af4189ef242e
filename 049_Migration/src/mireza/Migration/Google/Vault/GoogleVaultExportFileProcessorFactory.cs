/*
 * Creates Vault export file processors that all share one injected common helper; a null helper is
 * rejected at construction.
 */
using mireza.Migration.Core;
using System;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Factory class to get <see cref="GoogleVaultExportFileProcessor"/> implementations
    /// </summary>
    public class GoogleVaultExportFileProcessorFactory : IGoogleVaultExportFileProcessorFactory
    {
        private readonly IGoogleVaultExportFileProcessorCommon _exportFileProcessorCommon;
        private static NLog.Logger _logger = NLog.LogManager
              .GetLogger(LoggerNames.GOOGLE);

        public GoogleVaultExportFileProcessorFactory(
          IGoogleVaultExportFileProcessorCommon exportFileProcessorCommon)
        {
            _exportFileProcessorCommon = exportFileProcessorCommon
              ?? throw new ArgumentNullException(nameof(exportFileProcessorCommon));
        }

        /// <summary>
        /// Returns implemented processor
        /// </summary>
        public IGoogleVaultExportFileProcessor GetExportFileProcessor()
        {
            // Each call builds a new processor, but every processor receives the same helper
            // instance, along with its configuration, storage and database access.
            return new GoogleVaultExportFileProcessor(_exportFileProcessorCommon);
        }
    }
}
