using System;
using System.Globalization;
using PoweredBy.MigrationInterface.Models;

namespace PoweredBy.Domain.CloudStorageLogs
{
    public partial class CloudStorageTraceFilesWatcher
    {
        /// <summary>
        /// Sets what the watcher follows: the trace files of the migration (configuration) named by
        /// applicationName, started at migrationStartDate (when not given, the start date the
        /// primary service recorded for the migration). The file names carry the configuration
        /// name and the start time as the logger writes it ("yyyyMMdd_HHmmss"). The temporary
        /// folder of the watched files is then created afresh.
        /// </summary>
        private void SetFolderTraceSettings(string applicationName, Guid customerId, CloudStorageTraceType traceType, DateTime? migrationStartDate)
        {
            string configurationName = applicationName;
            string parentConfigurationName = null;
            string domainName = null;

            if (Guid.TryParse(applicationName, out var configurationId))
            {
                var configuration = this._configurationRepository.GetById(configurationId);
                if (configuration != null)
                {
                    configurationName = configuration.Name;
                    domainName = configuration.Domain;
                    if (configuration.ParentId.HasValue)
                    {
                        parentConfigurationName = this._configurationRepository.GetById(configuration.ParentId.Value)?.Name;
                    }
                }
            }

            if (!migrationStartDate.HasValue)
            {
                migrationStartDate = this._migrationProcessInternalRepository.Get(applicationName)?.MigrationStartDate;
            }

            this.Settings = new CloudStorageTraceFilesWatcherSettings
            {
                ApplicationName = applicationName,
                CustomerId = customerId,
                TraceType = traceType,
                ConfigurationName = configurationName,
                ParentConfigurationName = parentConfigurationName,
                DomainName = domainName,
                MigrationStartDate = migrationStartDate,
                LastMigrationStartTime = migrationStartDate?.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) ?? string.Empty
            };

            this.Settings.FileToWatch = this.CreateFileTraceOptions();
            this.SetFolderPermission();
        }
    }
}
