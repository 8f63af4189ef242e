/*
 * Uploads service logs, migration trace files and a copy of the migration configuration to a cloud
 * storage bucket as zip archives. Every upload goes through SendData, which reads the cached
 * CloudStorageConfiguration and builds a fresh Google storage service. That service is built under
 * a named lock, and the decoded P12 key is written to the customer's files folder first. Object
 * names come from domain, configuration, optional parent configuration and migration start date
 * via GetBucketRootPath and its wrappers. Trace files are sent twice: bundled into one timestamped
 * archive, and each in its own archive, two at a time in parallel. SendFile, ZipAndSendFiles and
 * the configuration and service trace dispatchers log failures instead of rethrowing; SendData
 * lets them propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PoweredBy.DataAccess;
using NLog;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.Models;

using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationManagment;
using System.Threading.Tasks;
using Path = Pri.LongPath.Path;
using File = Pri.LongPath.File;
using FileInfo = Pri.LongPath.FileInfo;

namespace PoweredBy.SlaveService.CloudStorageLogs
{
    public class CloudStorageFilesDispatcher : ICloudStorageFilesDispatcher
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IStorageLocationManager _storageLocationManager;

        public CloudStorageFilesDispatcher(
            IConnectionFactory connectionFactory,
            IStorageLocationManager storageLocationManager)
        {
            // Both dependencies are required: the connection string and the storage folders feed
            // every service built in GetCloudStorageService.
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        }

        private static readonly Logger Log = LogManager.GetLogger(nameof(CloudStorageFilesDispatcher));

        /// <summary>
        /// Used both as the application name in the migration configuration and to locate the files
        /// folder where the P12 key is written.
        /// </summary>
        private static string _ApplicationName = "MigrationSlaveService";

        /// <summary>
        /// Send file to cloud storage.
        /// </summary>
        public void SendFile(Stream stream, string bucketFileName, Guid customerId)
        {
            // Any exception, such as a null configuration or an upload error, is only logged as a
            // warning. The upload's bool result is discarded, so callers cannot tell whether the
            // file arrived.
            try
            {
                SendData(customerId, bucketFileName, "application/zip", stream);
            }
            catch (Exception exc)
            {
                Log.Warn(exc, $"CloudStorageFilesDispatcher.SendFile: failed sending file to cloud storage: ");
            }
        }

        /// <summary>
        /// Zips files to stream and sends the stream to cloud storage.
        /// </summary>
        /// <param name="files">The files to be zipped and send to cloud storage</param>
        /// <param name="bucketFileName">The file destination in cloud storage.</param>
        /// <param name="customerId">The CUstomerId.</param>
        public bool ZipAndSendFiles(List<string> files, string bucketFileName, Guid customerId)
        {
            Log.Debug("ZipAndSendFiles");

            // Null and empty lists return false without touching storage.
            if (files == null || !files.Any())
            {
                Log.Warn("ZipAndSendFiles, files null or empty: {0}", bucketFileName);
                return false;
            }

            bool result = false;

            try
            {
                // The whole archive is held in memory, so memory use grows with the compressed
                // size of all the files.
                using (MemoryStream memStream = new MemoryStream())
                {
                    // A false result from the zip helper ends the call with false, and nothing is
                    // uploaded.
                    if (!ZipUtils.ZipFilesToStream(memStream, files, false))
                    {
                        Log.Debug("There are no file to send to cloud storage.");
                        return result;
                    }

                    // Writing the archive leaves the stream position at its end; without
                    // rewinding, the upload would read from the end and find no data.
                    memStream.Seek(0, SeekOrigin.Begin);
                    result = SendData(customerId, bucketFileName, "application/zip", memStream);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in ZipAndSendFiles for {0}", bucketFileName);
            }

            // False means empty input, nothing zipped, an exception, or a false return from the
            // storage service.
            return result;
        }

        /// <summary>
        /// Keys are bucket object names and values are local file paths. Each file is zipped alone
        /// and uploaded separately, and a failure for one entry is logged without stopping the
        /// others. Nothing is returned, so callers learn nothing about individual results.
        /// </summary>
        public void ZipAndSendBySingleFileTraces(Dictionary<string, string> files, Guid customerId)
        {
            var customerIdLocal = customerId;

            Log.Debug("ZipAndSendFiles");

            // At most two files are zipped and uploaded at once. Each upload builds its own
            // storage service, and that setup runs inside the lock in GetCloudStorageService.
            ParallelOptions parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = 2
            };

            Parallel.ForEach(files, parallelOptions, (file) =>
            {
                try
                {
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        if (!ZipUtils.ZipFilesToStream(memStream, new List<string> { file.Value }, false))
                        {
                            Log.Debug("There are no file to send to cloud storage.");
                            return;
                        }

                        memStream.Seek(0, SeekOrigin.Begin);
                        SendData(customerIdLocal, file.Key, "application/zip", memStream);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "CloudStorageFilesDispatcher.SendFile: failed sending file to cloud storage: ");
                }
            });
        }

        /// <summary>
        /// Reads the cached configuration on every call; if the section was not loaded, the
        /// configuration is null and the property read throws to the caller. A new storage service,
        /// including its certificate write, is created for each upload.
        /// </summary>
        public bool SendData(Guid customerId, string bucketFileName, string contentType, Stream stream)
        {
            Log.Debug("ZipAndSendFiles to {0}", bucketFileName);
            var configuration = CloudStorageConfiguration.GetConfiguration();
            var bucket = configuration.BucketName;
            return GetCloudStorageService(customerId, configuration).UploadFile(bucket, bucketFileName, contentType, stream);
        }

        private IGoogleStorageService GetCloudStorageService(Guid customerId, CloudStorageConfiguration configuration)
        {
            Log.Debug("GetCloudStorageService");
            // A fresh configuration is built per call, carrying the service account, the customer
            // id and the SQL connection string; the remaining flags are fixed values.
            var migrationConfig = new Configuration
            {
                ImportGoogleServiceAccountEmail = configuration.ServiceAccountEmail,
                MultiServerMigration = true,
                ApplicationName = _ApplicationName,
                CustomerId = customerId,
                MigrationHistoryLocation = DatabasePlatform.CloudStorage,
                UseHybridDb = true,
                SqlConnectionString = _connectionFactory.ConnectionString,
                LaunchReportViewer = false,
                MigrationPlatformImport = MigrationPlatformImport.GSuiteRESTAPIBatchHybridProcess
            };

            // Folder setup, folder creation and the certificate write all happen inside the named
            // lock. Concurrent callers, such as the two parallel uploads, write to the same
            // private.p12 path. The built service is the lambda's return value.
            return MutexLocker.LockAndExecute(() =>
            {
                ConfigurationUtils.ConfigureStorage(migrationConfig, customerId, false, _storageLocationManager);
                FolderStructure.CreateRequiredFolders(migrationConfig);

                // Create and set certificate path
                // First find folder where to save it.
                var filesFolder = _storageLocationManager.GetFilesFolder(customerId, _ApplicationName);
                // The key path is set on migrationConfig before the service is constructed from
                // it.
                migrationConfig.GoogleCloudStoragePrivateKeyPathImport = SaveCertificateFile(filesFolder, configuration.P12CertificateInBase64);

                return new GoogleStorageService(migrationConfig, configuration.ServiceAccountEmail, false);
            }, "ConfigFolderInitialization", -1);
        }

        /// <summary>
        /// Save private key file.
        /// </summary>
        /// <param name="folder">Folder where to save it.</param>
        /// <param name="p12CertificateInBase64">Key file base64 encoded.</param>
        private string SaveCertificateFile(string folder, string p12CertificateInBase64)
        {
            Log.Debug("SaveCertificateFile");

            // Null or non-Base64 text throws here, and the exception propagates to the caller's
            // handler. An existing private.p12 in the folder is overwritten.
            var data = Convert.FromBase64String(p12CertificateInBase64);
            var path = Path.Combine(folder, "private.p12");
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Slashes in configuration names become underscores so each name stays one path segment,
        /// while the separator between parent and child remains a slash. Example: domain "d.com",
        /// configuration "a/b" and parent "p" give "d.com/p/a_b"; with a start date, "/" and the
        /// formatted date are appended.
        /// </summary>
        public string GetBucketRootPath(string domainName, string configurationName, string parentConfigurationName, DateTime? startMigrationDate = null)
        {
            if (configurationName.Contains(@"/"))
            {
                configurationName = configurationName.Replace('/', '_');
            }

            var configurationNameValue = configurationName;
            if (!string.IsNullOrEmpty(parentConfigurationName))
            {
                if (parentConfigurationName.Contains(@"/"))
                {
                    parentConfigurationName = parentConfigurationName.Replace('/', '_');
                }

                configurationNameValue = $"{parentConfigurationName}/{configurationName}";
            }

            var pathRoot = $"{domainName}/{configurationNameValue}";
            if (startMigrationDate.HasValue)
            {
                pathRoot = $"{pathRoot}/{startMigrationDate.Value.ToString(FileConstants.DirectorySortableDateTimeFormat)}";
            }

            return pathRoot;
        }

        private string GetBucketRootPath(CloudStorageDispatchParameters parameters)
        {
            // ReportsOnly dispatches omit the start date, so their objects land in the
            // configuration folder without a date segment.
            if (parameters.DispatchType == DispatchFilesType.ReportsOnly)
            {
                return GetBucketRootPath(
                    parameters.DomainName,
                    parameters.ConfigurationName,
                    parameters.ParentConfigurationName);
            }

            return GetBucketRootPath(
                parameters.DomainName,
                parameters.ConfigurationName,
                parameters.ParentConfigurationName,
                parameters.StartMigrationDate);
        }

        public void DispatchConfigurationFile(CloudStorageDispatchParameters parameters)
        {
            // Declared outside the try so the finally block can dispose it whatever happens.
            MemoryStream outputMemoryStream = null;

            try
            {
                Log.Debug("DispatchConfigurationFile");

                const string CfgName = FileConstants.ConfigurationFileName;
                // The object name is fixed for a given root, so every dispatch for the same
                // configuration targets the same currentConfig.zip.
                var zipFileName = $"{GetBucketRootPath(parameters)}\\currentConfig.zip";
                Log.Debug("DispatchTraceFiles zipFileName:{0}");

                // The copy, not parameters.Configuration, is what gets serialized and uploaded.
                var configToSend = CoreConfigurationUtils.CopyConfigurationForCloudStorage(parameters.Configuration);

                using (MemoryStream inputMemoryStream = new MemoryStream())
                {
                    configToSend.SaveXml(inputMemoryStream);
                    // The input stream is disposed after zipping. If ZipStream returns something
                    // other than a MemoryStream, the as cast yields null and nothing is sent.
                    outputMemoryStream = ZipUtils.ZipStream(inputMemoryStream, CfgName, 5, false) as MemoryStream;
                }

                if (outputMemoryStream != null)
                {
                    Log.Debug("before send to cloud scorage");
                    // SendFile swallows its own errors, so the outer catch only sees failures from
                    // building the path, copying, serializing or zipping.
                    SendFile(outputMemoryStream, zipFileName, parameters.Configuration.CustomerId);
                }

                Log.Debug("DispatchConfigurationFile END");
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "DispatchConfigurationFile");
            }
            finally
            {
                if (outputMemoryStream != null)
                {
                    outputMemoryStream.Dispose();
                }
            }
        }

        public void DispatchServiceTraceFiles(CloudStorageDispatchParameters parameters)
        {
            try
            {
                Log.Trace("DispatchTraceFiles");

                // The combined archive gets a new timestamped name on each call, so repeated
                // dispatches add objects rather than reuse one.
                var zipFileName = GetTraceFilesBucketPath(
                    parameters.DomainName,
                    parameters.ConfigurationName,
                    parameters.ParentConfigurationName,
                    parameters.SlaveId,
                    parameters.TraceType.ToString(),
                    parameters.StartMigrationDate);

                var appFolder = _storageLocationManager.GetCommonApplicationFolder();
                var slaveLogPath = Path.Combine(appFolder, ObbeNoSlaveServiceConstants.SlaveLogFileName);
                var warningLogPath = Path.Combine(appFolder, ObbeNoSlaveServiceConstants.SlaveWarningLogFileName);

                // Both application logs are bundled into one archive. A false result is only
                // logged, and the per-file uploads below still run.
                var logFiles = new List<string>
                {
                    warningLogPath,
                    slaveLogPath
                };

                if (!ZipAndSendFiles(logFiles, zipFileName, parameters.Configuration.CustomerId))
                {
                    Log.Error("Could not send log trace files to cloud storage");
                }

                var timeFolderLogPath = GetMigrationTraceStartMigrationPath(
                    parameters.DomainName,
                    parameters.ConfigurationName,
                    parameters.ParentConfigurationName,
                    parameters.StartMigrationDate);
                Log.Trace("DispatchTraceFiles timeFolder:{0}", timeFolderLogPath);

                // The per-file copies use fixed names under the TraceWatch folder and the slave
                // id, so each dispatch for the same start date reuses the same two object names.
                Dictionary<string, string> singleFiles = new Dictionary<string, string>
                {
                    {
                        $"{timeFolderLogPath}/{parameters.SlaveId}\\log.zip", Path.Combine(appFolder, ObbeNoSlaveServiceConstants.SlaveLogFileName)
                    },
                    {
                        $"{timeFolderLogPath}/{parameters.SlaveId}\\warning.zip", Path.Combine(appFolder, ObbeNoSlaveServiceConstants.SlaveWarningLogFileName)
                    }
                };

                ZipAndSendBySingleFileTraces(singleFiles, parameters.Configuration.CustomerId);

                Log.Trace("END DispatchTraceFiles");
            }
            catch (Exception exc)
            {
                Log.Error(exc, "DispatchTraceFiles");
            }
        }

        public void DispatchMigrationTraceFilesJobs(IEnumerable<TraceFileCloudStorageJob> jobs)
        {
            // Jobs run one after another; null or empty input does nothing.
            if (jobs == null || !jobs.Any())
            {
                return;
            }

            foreach (var job in jobs)
            {
                DispatchMigrationTraceFiles(
                    job.FilesToTransfer,
                    job.Settings,
                    job.RemoveSentFilesFromDisk);
            }
        }

        public void DispatchMigrationTraceFiles(
            IEnumerable<FileInfo> fileInfos,
            CloudStorageTraceFilesWatcherSettings settings,
            bool removeSentFilesFromDisk)
        {
            if (fileInfos == null || !fileInfos.Any())
            {
                Log.Trace("DispatchMigrationTraceFiles to cloud storage, no files found. Return with no errors.");
                return;
            }

            var newFileInfosToSend = new List<FileInfo>();
            Log.Trace(
                "DispatchMigrationTraceFiles to cloud storage, trying to send {0} files with pattern: {1}.",
                fileInfos.Count(),
                settings.FileToWatch.FileNamePattern);

            // Per-file object names are built under the MigrationTrace folder from each file's
            // original name. Two files with the same name in one batch therefore share a key, and
            // the later one wins in the dictionary.
            var startMigrationDateFolderPath = GetMigrationTraceFilesPath(
                    settings.DomainName,
                    settings.ConfigurationName,
                    settings.ParentConfigurationName,
                    settings.MigrationStartDate);
            var singleFiles = new Dictionary<string, string>();

            foreach (var file in fileInfos)
            {
                // One inaccessible file ends the whole call: files renamed earlier in this loop
                // are neither sent nor removed.
                if (!file.IsFileAccessible())
                {
                    // Can't move this file yet.
                    Log.Error("DispatchMigrationTraceFiles file with changes in progress: {0}.", file.Name);
                    return;
                }

                // A null result from the rename helper is treated as an already handled file and
                // skipped. Only renamed files go into the bundle and the per-file map.
                var renamedFileInfo = file.RenameWithLastWriteDateAndMoveToSubdir(FileConstants.DirectorySortableDateTimeFormat, settings.FileToWatch.TempFolderName);
                if (renamedFileInfo != null)
                {
                    Log.Trace("DispatchMigrationTraceFiles file copied in temp folder: {0}.", renamedFileInfo.FullName);
                    newFileInfosToSend.Add(renamedFileInfo);
                    singleFiles[$"{startMigrationDateFolderPath}/{settings.SlaveId}\\{file.Name}\\log.zip"] = renamedFileInfo.FullName;
                }
                else
                {
                    Log.Trace("DispatchMigrationTraceFiles DON'T copied file in temp folder, probably is already as renamed and moved.");
                }
            }

            if (!newFileInfosToSend.Any())
            {
                Log.Trace("DispatchMigrationTraceFiles to cloud storage, no files found to be rename. Return with no errors.");
                return;
            }

            var zipFileName = GetTraceFilesBucketPath(
                settings.DomainName,
                settings.ConfigurationName,
                settings.ParentConfigurationName,
                settings.SlaveId,
                settings.TraceType.ToString(),
                settings.MigrationStartDate);

            // Both the bundle and the per-file uploads go out. Only the bundle's result decides
            // whether local files are removed.
            var sent = ZipAndSendFiles(
                    newFileInfosToSend.Select(a => a.FullName).ToList(),
                    zipFileName,
                    settings.CustomerId);

            if (singleFiles?.Count > 0)
            {
                Log.Trace("DispatchMigrationTraceFilestoXX {0}", startMigrationDateFolderPath);
                ZipAndSendBySingleFileTraces(
                    singleFiles,
                    settings.CustomerId);
            }

            if (!sent)
            {
                Log.Warn("DispatchMigrationTraceFiles to cloud storage failed.");
                return;
            }

            // Removal happens only when the bundle upload returned true and the caller asked for
            // it; per-file upload results do not affect it.
            if (removeSentFilesFromDisk)
            {
                // Remove the renamed files that were sent.
                foreach (var fileInfoToRemove in newFileInfosToSend)
                {
                    fileInfoToRemove.RemoveFileInfoSafe();
                }
            }
        }

        public string GetTraceFilesBucketPath(
            string domainName,
            string configurationName,
            string parentConfigurationName,
            string slaveId,
            string traceType,
            DateTime? startMigrationDate)
        {
            var pathRoot = GetBucketRootPath(domainName, configurationName, parentConfigurationName, startMigrationDate);
            // Uses the UTC time of the call, so each call yields a new object name. Example: root
            // "d.com/c", slave "s1" and trace type "Info" give "d.com/c/s1/Info/<time>\Info.zip".
            var currentTime = DateTime.UtcNow.ToString(FileConstants.DirectorySortableDateTimeFormat);
            return $"{pathRoot}/{slaveId}/{traceType}/{currentTime}\\{traceType}.zip";
        }

        private string GetMigrationTraceFilesPath(
            string domainName,
            string configurationName,
            string parentConfigurationName,
            DateTime? startMigrationDate)
        {
            // Prefix for the per-file migration trace archives built in
            // DispatchMigrationTraceFiles.
            return $"{GetBucketRootPath(domainName, configurationName, parentConfigurationName, startMigrationDate)}\\MigrationTrace";
        }

        private string GetMigrationTraceStartMigrationPath(
            string domainName,
            string configurationName,
            string parentConfigurationName,
            DateTime? startMigrationDate)
        {
            // Prefix for the per-file service log archives built in DispatchServiceTraceFiles.
            return $"{GetBucketRootPath(domainName, configurationName, parentConfigurationName, startMigrationDate)}\\TraceWatch";
        }
    }
}
