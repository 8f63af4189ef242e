/*
 * Uploads environment scan report files to cloud storage and keeps a database row for each upload.
 * UploadReport derives a report ID from the configuration ID, report name and file creation time.
 * If a completed, not-soon-expiring upload already has that ID, its status is returned; otherwise
 * an InProgress row is inserted and the file is handed to the report processor. A background loop
 * started by RunStaleDataWatcher runs once an hour, deleting expired rows together with their
 * cloud objects. Both paths share a single storage service that is created lazily under a lock.
 * Dispose cancels that loop.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Google.EnvironmentScan;
using NLog;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.CloudStorageLogs;
using PoweredBy.Domain.Common;

namespace PoweredBy.Domain.EnvironmentScan
{
    // Responsible for the storage of environment scan reports in the cloud.
    public class EnvironmentScanReportManager : IEnvironmentScanReportManager, IDisposable
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(EnvironmentScanReportManager));
        /// <summary>
        /// The lock is static, so every instance of this class waits on the same object when
        /// creating its storage service.
        /// </summary>
        private static object _lock = new object();

        private readonly IScanReportUploadRepository _repository;
        private readonly IEnvironmentScanReportProcessor _environmentScanReportProcessor;
        private readonly IRetryExecuter _retryExecuter;
        private readonly IConnectionFactory _connectionFactory;
        private readonly IStorageLocationManager _storageLocationManager;
        /// <summary>
        /// Stays null until RunStaleDataWatcher runs, which is why Dispose uses a null-conditional
        /// cancel.
        /// </summary>
        private CancellationTokenSource _cts;
        
        /// <summary>
        /// Built on first use by GetEnvironmentReportStorageService and then reused by both uploads
        /// and cleanup.
        /// </summary>
        private IEnvironmentReportStorageService _environmentReportStorageService;
        /// <summary>
        /// A fixed identifier passed to CloudStorageUtils as the storage location for these
        /// reports.
        /// </summary>
        private readonly Guid _storageLocation = new Guid("b81aa3c6-333d-4547-a24b-69548e4bbeb1");
        
        public EnvironmentScanReportManager(
            IScanReportUploadRepository repository,
            IRetryExecuter retryExecuter,
            IConnectionFactory connectionFactory,
            IStorageLocationManager storageLocationManager,
            IEnvironmentScanReportProcessor environmentScanReportProcessor)
        {
            // Every dependency is required; passing null for any of them throws
            // ArgumentNullException at construction.
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            _environmentScanReportProcessor = environmentScanReportProcessor ?? throw new ArgumentNullException(nameof(environmentScanReportProcessor));
        }

        // Start the stale data watcher process.
        public void RunStaleDataWatcher()
        {
            _cts = new CancellationTokenSource();
            // The first cleanup pass runs at once and the loop then waits 60 minutes between
            // passes. Cancelling during the delay ends the task with a cancellation exception, and
            // nothing observes it because the task is never awaited.
            Task.Run(async () =>
            {
                while (!_cts.IsCancellationRequested)
                {
                    await StalledDataWatcherProcess();
                    await Task.Delay(TimeSpan.FromMinutes(60), _cts.Token);
                }
                
            }, _cts.Token);
        }

        public UploadEnvScanReportStatus UploadReport(UploadEnvironmentScanReportRequest request)
        {
            // This check sits outside the try, so a null request is not converted into an Error
            // status.
            ThrowIf.Argument.IsNull(request, nameof(request));
            
            try
            {
                var fi = new FileInfo(request.FilePath);
                if (!fi.Exists)
                {
                    throw new FileNotFoundException("Provided file was not found. File path: " + request.FilePath);
                }

                // Check for previous uploads of the same report
                var reportId = CreateReportId(request.ConfigurationId.ToString(), request.ReportName, fi.CreationTimeUtc);
                // The same configuration, report name and file creation time always give the same
                // ID. So re-uploading an unchanged file returns the stored status instead of
                // uploading again.
                if (HasExistingUpload(reportId, out var status))
                {
                    Log.Trace("Found existing upload for file: {FileName}", request.FilePath);
                    return status;
                }
                
                // Upload New Report
                var env = GetEnvironmentReportStorageService();
                var entryId = Guid.NewGuid();
                var dbEntry = new ScanReportUploadEntry()
                {
                    Id = entryId,
                    ReportId = reportId,
                    ReportName = request.ReportName,
                    StartDate = DateTime.UtcNow,
                    State = ScanReportUploadState.InProgress
                };
                _repository.Insert(dbEntry);
                // The row is written first so that entryId already names it when the processor
                // receives it. The caller gets InProgress immediately, without a signed URL.
                _environmentScanReportProcessor.Upload(env, entryId, fi);

                return new UploadEnvScanReportStatus()
                {
                    Id = entryId,
                    State = ScanReportUploadState.InProgress,
                    ReportName = dbEntry.ReportName
                };
            }
            catch (Exception e)
            {
                Log.Error(e, "Cannot upload enviornment scan report.");
                // Any failure after the null check ends here: a missing file, a repository error
                // or a storage error all give Id Guid.Empty and State Error. Only the log tells
                // which step failed.
                return new UploadEnvScanReportStatus()
                {
                    Id = Guid.Empty,
                    State = ScanReportUploadState.Error
                };
            }
        }

        public void Dispose()
        {
            // Stop the stale data watcher process.
            _cts?.Cancel();
        }

        /// <summary>
        /// For each expired row, the cloud object is removed first (only when ObjectName is set)
        /// and then the row. An exception ends the whole pass, and the remaining rows wait for the
        /// next hourly run.
        /// </summary>
        private async Task StalledDataWatcherProcess()
        {
            try
            {
                var expired = _repository.GetExpired();
                foreach (var e in expired)
                {
                    if (!string.IsNullOrWhiteSpace(e.ObjectName))
                    {
                        await GetEnvironmentReportStorageService().DeleteFile(e.ObjectName);
                        Log.Trace("Deleted file object from cloud storage. File object: {FileObject}", e.ObjectName);
                    }
                    _repository.Delete(e.Id);
                    Log.Trace("Deleted database entry. Id: {Id}", e.Id);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error deleting stale data entries.");
            }
        }

        /// <summary>
        /// Returns true only for a Completed row whose expiry is more than 30 minutes away. For
        /// example, a row expiring in 20 minutes returns false, so a fresh upload with a new entry
        /// is made.
        /// </summary>
        private bool HasExistingUpload(string reportId, out UploadEnvScanReportStatus status)
        {
            status = new UploadEnvScanReportStatus();
            try
            {
                var uploadEntry = _repository.GetByReportId(reportId);
                if (uploadEntry != null && uploadEntry.State == ScanReportUploadState.Completed)
                {
                    if (uploadEntry.ExpirationDate > DateTime.UtcNow.AddMinutes(30))
                    {
                        status.Id = uploadEntry.Id;
                        status.State = uploadEntry.State;
                        status.SignedUrl = uploadEntry.SignedUrl;
                        status.ReportName = uploadEntry.ReportName;
                        return true;
                    }
                }

                return string.IsNullOrWhiteSpace(status.SignedUrl) == false;
            }
            catch (Exception e)
            {
                // A repository failure does not block the caller; the report is simply uploaded
                // again.
                Log.Warn(e, "Checking for existing upload operation stopped with exception.");
                return false; // Pretend item does not exist.
            }
        }

        /// <summary>
        /// The three parts are joined with no separator, and the DateTime is formatted as text.
        /// That default text has whole-second resolution, so sub-second differences in creation
        /// time give the same hash.
        /// </summary>
        private static string CreateReportId(string sku, string reportName, DateTime createdDateUtc)
        {
            return StringUtil.SHA1($"{sku}{reportName}{createdDateUtc}");
        }

        private IEnvironmentReportStorageService GetEnvironmentReportStorageService()
        {
            // Every call takes the lock, so concurrent first uses create exactly one service. If
            // creation throws, the field stays null and the next call tries again.
            lock (_lock)
            {
                if (_environmentReportStorageService == null)
                {
                    // The configuration is read only when the service is first built; later calls
                    // reuse the service without rereading it.
                    var configuration = CloudStorageConfiguration.GetConfiguration();
                    _environmentReportStorageService =
                        CloudStorageUtils.GetGoogleStorageService<EnvironmentReportStorageService>(_storageLocation,
                            configuration, 
                            _connectionFactory.ConnectionString, 
                            _storageLocationManager, 
                            _retryExecuter,
                            (config, retry) => new EnvironmentReportStorageService(config, retry));
                }
                return _environmentReportStorageService;
            }
        }
    }
}
