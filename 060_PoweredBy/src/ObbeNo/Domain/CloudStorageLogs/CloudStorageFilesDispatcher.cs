/*
 * Uploads local trace logs and a copy of the migration configuration to a customer's cloud storage
 * bucket, zipping each payload in memory first. The dispatch methods build a bucket path from the
 * domain, the configuration name, an optional parent configuration and the migration start date.
 * They zip the chosen files and pass every upload through SendData, which adds the current UTC
 * time to the stored file name. The storage service that SendData uses is created on the first
 * upload and then shared by all later uploads of the instance. Trace logs are uploaded twice: once
 * as one combined zip under a per-slave, per-trace-type folder, and once as one zip per file under
 * a shared last-trace folder.
 */
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google;

using Microsoft.Extensions.Options;

using NLog;

using PoweredBy.Common.Utils;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Common;
using Constants = PoweredBy.Domain.Common.Constants;
using PoweredBy.Domain.Interfaces;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.Models;

using Polly;

using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PoweredBy.Domain.CloudStorageLogs
{
    public class CloudStorageFilesDispatcher : ICloudStorageFilesDispatcher
    {
        private readonly IStorageLocationManager _storageLocationsManager;
        /// <summary>
        /// Not readonly because SendData creates it lazily on the first upload; after that it stays
        /// set for the life of the instance.
        /// </summary>
        private ILoggingStorageService _loggingStorageService;
        private readonly IPlatformConnectionRepository _connectionRepository;
        private readonly IConnectionConfigurationHelper _connectionConfigurationHelper;
        private readonly IPlatformConnectionFilesManager _platformConnectionFilesManager;
        private readonly IConnectionFactory _connectionFactory;
        private readonly IOptions<CloudStorageConfiguration> _cloudStorageConfiguration;

        public CloudStorageFilesDispatcher(
            IConnectionFactory connectionFactory,
           IStorageLocationManager storageLocationManager,
           IPlatformConnectionRepository connectionRepository,
           IConnectionConfigurationHelper connectionConfigurationHelper,
           IPlatformConnectionFilesManager platformConnectionFilesManager,
           IOptions<CloudStorageConfiguration> cloudStorageConfiguration)
        {
            _storageLocationsManager = storageLocationManager ??
                throw new ArgumentNullException(nameof(storageLocationManager));
            _connectionRepository = connectionRepository ??
                throw new ArgumentNullException(nameof(connectionRepository));
            _connectionConfigurationHelper = connectionConfigurationHelper ??
                throw new ArgumentNullException(nameof(connectionConfigurationHelper));
            _platformConnectionFilesManager = platformConnectionFilesManager ??
                throw new ArgumentNullException(nameof(platformConnectionFilesManager));
            _connectionFactory = connectionFactory ??
                throw new ArgumentNullException(nameof(connectionFactory));
            _cloudStorageConfiguration = cloudStorageConfiguration ??
                throw new ArgumentNullException(nameof(cloudStorageConfiguration));
        }

        private static readonly Logger s_log = LogManager.GetLogger(nameof(CloudStorageFilesDispatcher));

        public void ClearStorageServiceCache(Guid customerId)
        {
            CloudStorageUtils.ClearStorageServiceCache(customerId, _storageLocationsManager);
        }

        public void SendFile(Stream stream, string bucketFileName, Guid customerId)
        {
            try
            {
                // Failures are only logged as warnings, and SendData's bool result is discarded,
                // so callers of SendFile never learn whether the upload happened.
                SendData(customerId, bucketFileName, contentType: "text/plain", stream);
            }
            catch (Exception e)
            {
                s_log.Warn(e, "reading csv file fails");
            }
        }

        public bool ZipAndSendFiles(List<string> files, string bucketFileName, Guid customerId)
        {
            s_log.Debug("enter ZipAndSendFiles");

            // Null or empty input returns false without zipping, which is the same result a failed
            // upload gives.
            if (files == null || !files.Any())
            {
                s_log.Warn("No files detected to send. Cloud file name: {cloudFileName}", bucketFileName);
                return false;
            }

            var success = false;
            try
            {
                using var memoryStream = new MemoryStream();
                // A false result from ZipFilesToStream is treated as nothing to transfer and
                // reported to the caller as failure.
                if (!ZipUtils.ZipFilesToStream(memoryStream, files, false))
                {
                    s_log.Debug("ZipAndSendFiles: no log files to transfer");
                    return false;
                }

                // Rewinds the stream so the upload reads the archive from its first byte rather
                // than from wherever zipping left the position.
                memoryStream.Seek(0, SeekOrigin.Begin);

                success = SendData(customerId, bucketFileName, contentType: "text/plain", memoryStream);
            }
            catch (Exception e)
            {
                // Any exception leaves success false, so a zip or upload that throws reports the
                // same as a rejected upload.
                s_log.Error(e, "reading csv file fails. bucketFileName: {bucketFileName}", bucketFileName);
            }

            return success;
        }

        /// <summary>
        /// Uploads each dictionary entry separately: the key is the bucket file name and the value
        /// is the one local file zipped into it. Nothing is returned, and a failing entry is only
        /// logged without stopping the others.
        /// </summary>
        public void ZipAndSendBySingleFileTraces(Dictionary<string, string> files, Guid customerId)
        {
            s_log.Debug("enter ZipAndSendFiles");

            // At most two entries are zipped and uploaded at once, and Parallel.ForEach returns
            // only after every entry has finished.
            var options = new ParallelOptions { MaxDegreeOfParallelism = 2 };
            Parallel.ForEach(files, options, (file) =>
            {
                try
                {
                    using var memoryStream = new MemoryStream();
                    if (ZipUtils.ZipFilesToStream(memoryStream, new List<string> { file.Value }, false))
                    {
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        SendData(customerId, file.Key, contentType: "text/plain", memoryStream);
                    }
                    else
                    {
                        s_log.Debug("ZipAndSendBySingleFileTraces: no log files to transfer");
                    }

                }
                catch (Exception e)
                {
                    s_log.Error(e, "reading csv file fails. bucketFileName: {bucketFileName}", file.Key);
                }
            });
        }

        /// <summary>
        /// Returns the storage service's UploadFile result, or false when no service could be
        /// created.
        /// </summary>
        public bool SendData(Guid customerId, string bucketFileName, string contentType, Stream stream)
        {
            s_log.Debug("enter SendData. bucketFileName: {bucketFileName}", bucketFileName);

            // The service is built with the customerId of the first call only; later calls reuse
            // it whatever customerId they pass.
            if (_loggingStorageService == null)
            {
                _loggingStorageService = CloudLoggingStorageServiceFactory.CreateStorageService(
                    _connectionRepository,
                    _connectionConfigurationHelper,
                    _storageLocationsManager,
                    _platformConnectionFilesManager,
                    _connectionFactory,
                    new RetryExecuterBase(
                        new RetryExecuterManualConfiguration(6, 1000, 10000)),
                    customerId,
                    _cloudStorageConfiguration);
            }

            // The stored name always carries an upload timestamp, e.g. d/c/settings.zip is stored
            // as d/c/settings plus a 14-digit UTC stamp plus .zip. Repeated uploads to the same
            // bucket name therefore get distinct names unless they fall in the same second.
            return _loggingStorageService?.UploadFile(AppendDateTimeBeforeExtension(bucketFileName), contentType, stream) ?? false;
        }

        /// <summary>
        /// Inserts the current UTC time as yyyyMMddHHmmss between the file name and the extension
        /// and keeps the directory part. A name without an extension gets the stamp at its end,
        /// e.g. .../Full becomes .../Full followed by 14 digits.
        /// </summary>
        public static string AppendDateTimeBeforeExtension(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            var fileWithoutExt = Path.GetFileNameWithoutExtension(filePath);
            var extension = Path.GetExtension(filePath);

            var utcTime = System.DateTime.Now.ToUniversalTime();

            var newFileName = $"{fileWithoutExt}{utcTime:yyyyMMddHHmmss}{extension}";
            // Path.Combine uses the OS directory separator, so backslashes are turned into forward
            // slashes to keep the bucket object names uniform.
            return Path.Combine(directory, newFileName).Replace('\\', '/');
        }

        /// <summary>
        /// Builds domain/[parent/]configuration[/startDate]. Slashes inside the configuration names
        /// become underscores so that each name stays a single path segment. For example, domain d,
        /// configuration a/b, parent p and a start date give d/p/a_b/ followed by that date as
        /// yyyyMMddHHmmss. A null or empty parent is left out, and a null configurationName throws
        /// on Contains.
        /// </summary>
        public string GetBucketRootPath(string domainName, string configurationName, string parentConfigurationName, DateTime? startMigrationDate = null)
        {
            if (configurationName.Contains("/"))
            {
                configurationName = configurationName.Replace('/', '_');
            }

            string path = configurationName;
            if (!string.IsNullOrEmpty(parentConfigurationName))
            {
                if (parentConfigurationName.Contains("/"))
                {
                    parentConfigurationName = parentConfigurationName.Replace('/', '_');
                }

                path = $"{parentConfigurationName}/{configurationName}";
            }

            string bucketRootPath = $"{domainName}/{path}";
            if (startMigrationDate.HasValue)
            {
                bucketRootPath += $"/{startMigrationDate.Value:yyyyMMddHHmmss}";
            }

            return bucketRootPath;
        }

        private string GetRootPath(CloudStorageDispatchParameters parameters)
        {
            // Resource user mapping templates are stored without the start-date segment, so they
            // sit directly under the configuration folder rather than under one migration run.
            if (parameters.DispatchType == DispatchFilesType.ResourceUserMappingTemplate)
            {
                return GetBucketRootPath(parameters.DomainName, parameters.ConfigurationName, parameters.ParentConfigurationName);
            }

            return GetBucketRootPath(parameters.DomainName, parameters.ConfigurationName, parameters.ParentConfigurationName, parameters.StartMigrationDate);
        }

        public void DispatchConfigurationFile(CloudStorageDispatchParameters parameters)
        {
            // Declared outside the try so that the finally block can dispose it whether or not
            // sending throws.
            MemoryStream zippedStream = null;
            try
            {
                s_log.Debug("DispatchConfigurationFile");

                const string configurationFileName = "conf.xml";
                // The archive holds the configuration as conf.xml and is uploaded as settings.zip,
                // which SendData then timestamps.
                string bucketFileName = this.GetRootPath(parameters) + "/settings.zip";

                s_log.Debug("DispatchConfigurationFile: copying configuration");

                Configuration copiedConf = CoreConfigurationUtils.CopyConfigurationForCloudStorage(parameters.Configuration);

                // Handle the synchronous serialization inside its own using/dispose scope
                using (var buffer = new MemoryStream())
                {
                    copiedConf.SaveXml(buffer);
                    // If ZipStream returns something other than a MemoryStream, the cast yields
                    // null and nothing is sent, with no log entry.
                    zippedStream = ZipUtils.ZipStream(buffer, configurationFileName) as MemoryStream;
                }

                if (zippedStream != null)
                {
                    s_log.Debug("DispatchConfigurationFile: sending");
                    // SendFile swallows upload errors, so reaching the exit log does not mean the
                    // upload succeeded.
                    SendFile(zippedStream, bucketFileName, parameters.Configuration.CustomerId);
                }

                s_log.Debug("DispatchConfigurationFile: exit");
            }
            catch (Exception e)
            {
                s_log.Warn(e, "DispatchConfigurationFile");
            }
            finally
            {
                zippedStream?.Dispose();
            }
        }

        /// <summary>
        /// This method will be called before migration starts. This way we only upload the serviceTraces and FullCommon logs
        /// </summary>
        public void DispatchServiceTraceFiles(CloudStorageDispatchParameters parameters)
        {
            try
            {
                s_log.Trace("DispatchServiceTraceFiles");

                var domainName = parameters.DomainName;
                var configurationName = parameters.ConfigurationName;
                var parentConfigurationName = parameters.ParentConfigurationName;
                var slaveId = parameters.SlaveId;
                var traceType = parameters.TraceType;

                // The combined zip goes to root/slaveId/traceType/current UTC stamp/traceType. The
                // last traceType segment acts as the file name, which SendData stamps again.
                var bucketFileName = GetTraceFilesBucketPath(domainName, configurationName, parentConfigurationName, slaveId, traceType.ToString(), parameters.StartMigrationDate);

                //send to last-run folder FULL,COMMON
                var localCommonAppFolder = _storageLocationsManager.GetCommonApplicationFolder();

                var serviceNLog = Path.Combine(localCommonAppFolder, Constants.ServiceNLogTraceFileName);
                var globalSlaveNLog = Path.Combine(localCommonAppFolder, Constants.GlobalSlaveNLogTraceFileName);

                // Both service logs go into one archive; a false result is logged, but the
                // per-file uploads below still run.
                if (!this.ZipAndSendFiles(new List<string> { globalSlaveNLog, serviceNLog }, bucketFileName, parameters.Configuration.CustomerId))
                {
                    s_log.Error("DispatchServiceTraceFiles: nothing to send");
                }

                //SEND to domain/configuration-Name/time-migration-started/slaveID/migration-trace/file
                //Copy common Service trace files to last file trace migration.  
                var filePathLastFilesTraceMigration = GetLastFileTraceFilesBucketPath(parameters.DomainName, parameters.ConfigurationName, parameters.ParentConfigurationName, parameters.StartMigrationDate);
                s_log.Trace("DispatchServiceTraceFiles: copy service logs to last file trace migration ( {Path} )", filePathLastFilesTraceMigration);

                // Each log is also uploaded alone under the shared last-trace folder, with the
                // slaveId prefixed so that logs of different slaves do not collide.
                var filesToSendSingly = new Dictionary<string, string>
                {
                    [$"{filePathLastFilesTraceMigration}/{parameters.SlaveId}_{Constants.ServiceNLogTraceFileName}"] = Path.Combine(localCommonAppFolder, Constants.ServiceNLogTraceFileName),
                    [$"{filePathLastFilesTraceMigration}/{parameters.SlaveId}_{Constants.GlobalSlaveNLogTraceFileName}"] = Path.Combine(localCommonAppFolder,Constants.GlobalSlaveNLogTraceFileName)
                };

                this.ZipAndSendBySingleFileTraces(filesToSendSingly, parameters.Configuration.CustomerId);

                s_log.Trace("DispatchServiceTraceFiles: exit");
            }
            catch (Exception e)
            {
                s_log.Error(e, "DispatchServiceTraceFiles: fail");
            }
        }

        /// <summary>
        /// Jobs are processed one after another; DispatchMigrationTraceFiles has no try/catch of
        /// its own, so an exception in one job ends the loop for the remaining jobs.
        /// </summary>
        public void DispatchMigrationTraceFilesJobs(IEnumerable<TraceFileCloudStorageJob> jobs)
        {
            if (jobs == null || !jobs.Any())
            {
                return;
            }

            foreach (var job in jobs)
            {
                this.DispatchMigrationTraceFiles(job.FilesToTransfer, job.Settings, job.RemoveSentFilesFromDisk);
            }
        }

        /// <summary>
        /// Uploads a batch in two forms, one combined zip and one zip per file. It deletes the
        /// renamed local copies only if the combined upload succeeded and removeSentFilesFromDisk
        /// is set; per-file upload failures do not affect deletion.
        /// </summary>
        public void DispatchMigrationTraceFiles(IEnumerable<FileInfo> fileInfos, CloudStorageTraceFilesWatcherSettings settings, bool removeSentFilesFromDisk)
        {
            if (fileInfos == null || !fileInfos.Any())
            {
                s_log.Trace("DispatchMigrationTraceFiles: nothing  to send");

                return;
            }

            var renamedFiles = new List<FileInfo>();
            s_log.Trace("DispatchMigrationTraceFiles: {FileInfos} trace files begin sent now. FileNamePattern: {FileName}", fileInfos.Count(), settings.FileToWatch.FileNamePattern);

            var rootPath = this.GetSingleFileTracesBucketPath(settings.DomainName, settings.ConfigurationName, settings.ParentConfigurationName, settings.MigrationStartDate);

            var filesToSendSingly = new Dictionary<string, string>();
            foreach (var fileInfo in fileInfos)
            {
                // Renames the file with its last write time and moves it into the temp subfolder.
                // A null result means the rename failed, and the file is left out of this dispatch
                // and stays where it was.
                var newFileInfo = FileUtils.RenameWithLastWriteDateAndMoveToSubdir(fileInfo, "yyyyMMddHHmmss", settings.FileToWatch.TempFolderName);
                if (newFileInfo != null)
                {
                    s_log.Trace("DispatchMigrationTraceFiles: renamed file to send {FileName}", newFileInfo.FullName);
                    renamedFiles.Add(newFileInfo);

                    // The key uses the name from before renaming, prefixed with the slaveId; two
                    // inputs with the same name keep only the last entry.
                    filesToSendSingly[$"{rootPath}/{settings.SlaveId}_{fileInfo.Name}"] = newFileInfo.FullName;
                }
				else
				{
                    s_log.Trace("DispatchMigrationTraceFiles: Existing file could not be renamed {FileName}",
                        fileInfo.FullName);
                }
            }

            // Nothing is uploaded when every rename failed.
            if (!renamedFiles.Any())
            {
                s_log.Trace("DispatchMigrationTraceFiles: there where not files renamed to send");

                return;
            }

            var bucketFileName = this.GetTraceFilesBucketPath(settings.DomainName, settings.ConfigurationName, settings.ParentConfigurationName, settings.SlaveId, settings.TraceType.ToString(), settings.MigrationStartDate);

            var migrationFiles = renamedFiles.Select(x=>x.FullName).ToList();

            // Only the result of this combined upload decides the cleanup below.
            var success = ZipAndSendFiles(migrationFiles, bucketFileName, settings.CustomerId);
            if (filesToSendSingly.Count > 0)
            {
                s_log.Trace("DispatchMigrationTraceFiles: files to send singly in directory {path}", rootPath);
                ZipAndSendBySingleFileTraces(filesToSendSingly, settings.CustomerId);
            }

            // Renamed files stay in the temp subfolder when the combined upload failed.
            if (!success)
            {
                s_log.Warn("DispatchMigrationTraceFiles: upload failed, cleanup uploaded files avoided for local debugging");
                return;
            }

            if (removeSentFilesFromDisk)
            {
                renamedFiles.ForEach(f => SafeFileUtils.RemoveFileInfoSafe(f));
            }
        }

        /// <summary>
        /// Reads the clock on each call, so calls in different seconds give different folders. For
        /// example, root d/c, slave s and trace type Full give d/c/s/Full/&lt;UTC stamp&gt;/Full.
        /// </summary>
        public string GetTraceFilesBucketPath(string domainName, string configurationName, string parentConfigurationName, string slaveId, string traceType, DateTime? startMigrationDate)
        {
            var rootPath = GetBucketRootPath(domainName, configurationName, parentConfigurationName, startMigrationDate);

            var timestampPath = System.DateTime.UtcNow.ToString("yyyyMMddHHmmss");

            var path = $"{rootPath}/{slaveId}/{traceType}/{timestampPath}/{traceType}";

            return path;
        }

        /// <summary>
        /// Yields the same path as GetLastFileTraceFilesBucketPath: the bucket root plus the
        /// last-file-trace folder name.
        /// </summary>
        private string GetSingleFileTracesBucketPath(string domainName, string configurationName, string parentConfigurationName, DateTime? startMigrationDate)
        {
            var rootPath = GetBucketRootPath(domainName, configurationName, parentConfigurationName, startMigrationDate);

            var path = $"{rootPath}/{Constants.LastFileTraceMigrationName}";

            return path;
        }

        private string GetLastFileTraceFilesBucketPath(string domainName, string configurationName, string parentConfigurationName, DateTime? startMigrationDate)
        {
            var rootPath = GetBucketRootPath(domainName, configurationName, parentConfigurationName, startMigrationDate);

            var path = $"{rootPath}/{Constants.LastFileTraceMigrationName}";

            return path;
        }


    }
}
