/*
 * Accepts requests to upload a local file to Google cloud storage, and runs an hourly background
 * loop that removes expired uploads. UploadFile checks that the file exists and may reuse a Ready
 * entry with the same lookup key whose signed URL is still valid. Otherwise it inserts a
 * Processing entry and hands the file to the processor, which finishes the upload in the
 * background. The storage service is created lazily under a lock and shared by uploads and
 * cleanup. Dispose can stop the loop only after RunStaleDataWatcher has created the cancellation
 * source.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google.LargeFileUpload;
using Microsoft.Extensions.Options;
using NLog;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Common;
using PoweredBy.Domain.CloudStorageLogs;

namespace PoweredBy.Domain.LargeFileUpload;

public class LargeFileUploadManager : ILargeFileUploadManager, IDisposable
{
    private readonly ILargeFileUploadRepository _repository;

    private readonly ILargeFileUploadProcessor _largeFileUploadProcessor;

    private readonly IRetryExecuter _retryExecuter;

    private readonly IConnectionFactory _connectionFactory;

    private readonly IStorageLocationManager _storageLocationManager;

    /// <summary>
    /// Created by RunStaleDataWatcher and read by RunAsync on every iteration; it stays null until
    /// the watcher is started.
    /// </summary>
    private CancellationTokenSource  _stop;

    /// <summary>
    /// Fixed project id passed to the storage factory in GetStorageService.
    /// </summary>
    private readonly Guid _fileUploadProjectId = new("4AE99C69-8EDE-46EF-A641-C94E5F6709F1");

    private static readonly NLog.Logger _logger = LogManager.GetLogger("Domain.LargeFileUploadManager");

    /// <summary>
    /// Static, so a single lock serializes storage service creation across every manager instance.
    /// </summary>
    private static readonly object _lock = new();

    /// <summary>
    /// Built on first use by GetStorageService and reused after that.
    /// </summary>
    private ILargeFileStorageService _storageService;

    private readonly IOptions<CloudStorageConfiguration> _cloudStorageConfiguration;
    public LargeFileUploadManager(
        ILargeFileUploadRepository repository,
        IRetryExecuter retryExecuter,
        IConnectionFactory connectionFactory,
        IStorageLocationManager storageLocationManager,
        ILargeFileUploadProcessor largeFileUploadProcessor,
        IOptions<CloudStorageConfiguration> cloudStorageConfiguration)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _largeFileUploadProcessor = largeFileUploadProcessor ?? throw new ArgumentNullException(nameof(largeFileUploadProcessor));
        _cloudStorageConfiguration = cloudStorageConfiguration ?? throw new ArgumentNullException(nameof(cloudStorageConfiguration));
    }

    public void RunStaleDataWatcher()
    {
        _stop = new CancellationTokenSource();
        // Runs on the thread pool and returns at once; nothing awaits the loop.
        Task.Run(RunAsync, _stop.Token);
    }

    /// <summary>
    /// Every failure inside the try, including a missing file or a repository error, becomes an
    /// Error status with Guid.Empty instead of an exception.
    /// </summary>
    public UploadLargeFileStatus UploadFile(UploadLargeFileRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        Guid id;

        try
        {
            var reportFile = new System.IO.FileInfo(request.FilePath);

            if (!reportFile.Exists)
            {
                throw new System.IO.FileNotFoundException("File path does not exist. " + request.FilePath);
            }

            var lookUpKey = request.LookUpKey;

            // A Ready upload for the same key whose URL has enough validity left is returned as
            // is, and no new upload starts.
            if (TryGetUploadStatusIfExists(lookUpKey, out var statuses))
            {
                _logger.Trace("Large file already exists in storage: {filepath}", request.FilePath);
                return statuses;
            }

            // Resolved before the insert, so a failure to build the service leaves no orphan
            // Processing row.
            var storageService = GetStorageService();

            id = Guid.NewGuid();

            var largefileEntry = new LargeFileUploadEntry
            {
                Id = id, 
                LookUpKey = lookUpKey,
                FileName = request.FileName,
                StartDate = DateTime.UtcNow,
                State = LargeFileUploadState.Processing,
            };

            // The row must exist before Upload runs, because the processor later updates it by
            // this id to Ready or Error.
            _repository.Insert(largefileEntry);

            // Upload only schedules the work, so the status returned here is always Processing;
            // the outcome is reported later through the processor's event.
            _largeFileUploadProcessor.Upload(storageService, id, reportFile, request.DeleteFileAfterUpload);

            return new UploadLargeFileStatus
            {
                Id = id, 
                State = LargeFileUploadState.Processing,
                FileName = largefileEntry.FileName,
            };
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Error uploading large file.");
            return new UploadLargeFileStatus
            {
                Id = Guid.Empty,
                State = LargeFileUploadState.Error
            };
        }
    }

    /// <summary>
    /// Periodically cleans up the database and storage service from stale data,
    /// e.g. when pending uploads have expired or the cloud storage had some troubles with the upload.
    /// </summary>
    private async Task RunAsync()
    {
        // The check here stops the loop if cancellation arrives during a cleanup pass;
        // cancellation during the delay throws out of Task.Delay instead.
        while (!_stop.IsCancellationRequested)
        {
            // Cleanup catches its own exceptions, so a failed pass does not end the hourly loop.
            await CleanupStaleDataSynch();

            await Task.Delay(TimeSpan.FromMinutes(60), _stop.Token);
        }
    }

    private async Task CleanupStaleDataSynch()
    {
        try
        {
            var entries = _repository.GetExpired();

            foreach (var item in entries)
            {
                // Uploads that failed have their ObjectName cleared by the processor, so only
                // their row is removed.
                if (!string.IsNullOrWhiteSpace(item.ObjectName))
                {
                    // If this delete throws, the catch ends the whole pass and the remaining
                    // entries, this row included, wait for the next hour.
                    await GetStorageService().DeleteFile(item.ObjectName);

                    _logger.Trace("Stale data has been removed from cloud storage: {objectname}", item.ObjectName);
                }

                _repository.Delete(item.Id);

                _logger.Trace("Stale data has been removed from storage: {0}", item.Id);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error cleaning up stale file storage");
        }
    }

    /// <summary>
    /// Returns true only for a Ready entry that expires more than 30 minutes from now. Lookup
    /// errors count as no match, so a fresh upload proceeds.
    /// </summary>
    private bool TryGetUploadStatusIfExists(string lookUpKey, out UploadLargeFileStatus status)
    {
        status = new UploadLargeFileStatus();

        try
        {
            var statusEntry = _repository.GetByLookUpKey(lookUpKey);

            if (statusEntry != null && statusEntry.State == LargeFileUploadState.Ready)
            {
                // Example: at 12:00 an entry expiring at 12:40 is reused, but one expiring at
                // 12:20 is not and triggers a new upload.
                if (statusEntry.ExpirationDate > DateTime.UtcNow.AddMinutes(30))
                {
                    status.Id = statusEntry.Id;
                    status.State = statusEntry.State;
                    status.SignedUrl = statusEntry.SignedUrl;
                    status.FileName = statusEntry.FileName;
                    return true;
                }
            }

            return !string.IsNullOrWhiteSpace(status.SignedUrl);
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Error getting upload uploadstatus");
            return false;
        }
    }

    private ILargeFileStorageService GetStorageService()
    {
        lock (_lock)
        {
            // The ??= inside the lock makes concurrent first calls build the service only once per
            // instance; later calls return the cached one.
            return _storageService ??= CloudStorageUtils.GetGoogleStorageService<LargeFileStorageService>(_fileUploadProjectId, _cloudStorageConfiguration.Value, _connectionFactory.ConnectionString, _storageLocationManager, _retryExecuter, (configuration, retryExecuter) =>
                new LargeFileStorageService(configuration, retryExecuter));
        }
    }

    public void Dispose()
    {
        // Null-safe because the watcher may never have been started.
        _stop?.Cancel();
    }
}
