/*
 * Contract for a disposable watcher of configuration files, begun by calling Start.
 */
using System;

namespace PoweredBy.MigrationInterface
{
    public interface ICloudStorageConfigurationFilesWatcher : IDisposable
    {
        void Start();
    }
}
