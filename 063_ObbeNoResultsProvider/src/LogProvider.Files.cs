using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PoweredBy.ResultsProvider
{
    public partial class LogProvider
    {
        /// <summary>
        /// The log files that make up the requested log: the service's own log for a configuration
        /// log, and the migration's logs (per user or per worker, see
        /// GetLogFilesFromParallelMigrationPath) for an export or import log. When the migration
        /// logs cannot be found, the log files named in the logging configuration are used. Only
        /// files that exist are returned, each once.
        /// </summary>
        private IEnumerable<string> GetLogFiles()
        {
            var files = new List<string>();

            if (CheckIfConfigurationLogNeeded())
            {
                files.AddRange(GetLogFilesFromFileTarget());
            }

            if (CheckIfExportLogNeeded() || CheckIfImportLogNeeded())
            {
                var migrationLogs = GetLogFilesFromParallelMigrationPath()
                    .Where(f => !string.IsNullOrEmpty(f) && File.Exists(f))
                    .ToList();

                files.AddRange(migrationLogs.Count > 0 ? migrationLogs : GetLogFilesFromNLogLogFolder());
            }

            return files
                .Where(f => !string.IsNullOrEmpty(f) && File.Exists(f))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
