/*
 * Declares the cloud storage upload contract, keyed by customer id: zipping and sending file
 * lists, sending raw streams with a content type, building bucket paths from domain and
 * configuration names plus an optional migration start date, and dispatching configuration and
 * trace files. DispatchMigrationTraceFilesJobs takes TraceFileCloudStorageJob objects, which
 * bundle the same files, settings and removal flag that DispatchMigrationTraceFiles takes
 * separately.
 */
using PoweredBy.MigrationInterface.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace PoweredBy.MigrationInterface
{
    public interface ICloudStorageFilesDispatcher
    {
        bool ZipAndSendFiles(List<string> files, string bucketFileName, Guid customerId);
        void SendFile(Stream stream, string bucketFileName, Guid customerId);
        bool SendData(Guid customerId, string bucketFileName, string contentType, Stream stream);
        string GetBucketRootPath(string domainName, string configurationName,
            string parentConfigurationName, DateTime? startMigrationDate = null);
        string GetTraceFilesBucketPath(string domainName, string configurationName,
            string parentConfigurationName, string slaveId, string traceType, DateTime? startMigrationDate);
        void DispatchConfigurationFile(CloudStorageDispatchParameters parameters);
        void DispatchServiceTraceFiles(CloudStorageDispatchParameters parameters);
        void DispatchMigrationTraceFiles(
            IEnumerable<FileInfo> fileInfos,
            CloudStorageTraceFilesWatcherSettings settings,
            bool removeSentFilesFromDisk);
        void DispatchMigrationTraceFilesJobs(
            IEnumerable<TraceFileCloudStorageJob> jobs);
        void ClearStorageServiceCache(Guid customerId);
    }
}
