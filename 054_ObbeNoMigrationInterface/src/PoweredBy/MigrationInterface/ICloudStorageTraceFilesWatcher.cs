/*
 * Contract for a trace file watcher whose Settings and StartWatch arguments describe which
 * application, customer and trace type to watch until StopWatch is called.
 */
using PoweredBy.MigrationInterface.Models;
using System;

namespace PoweredBy.MigrationInterface
{
    public interface ICloudStorageTraceFilesWatcher
    {
        CloudStorageTraceFilesWatcherSettings Settings { get; set; }

        void StartWatch(
            string applicationName,
            Guid customerId,
            CloudStorageTraceType traceType,
            DateTime? migrationStartDate);

        void StopWatch();
    }
}
