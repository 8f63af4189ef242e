/*
 * Uploads a local file to cloud storage on a background task and records the result in the
 * repository. Upload checks its arguments, builds the object name and returns at once. On success
 * the task gets a signed URL valid for five hours, marks the entry Ready with URL, object name and
 * expiration, and publishes a completion event. A continuation handles any fault by marking the
 * entry Error and publishing an Error event. In both paths the local file is deleted when
 * requested.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Google.LargeFileUpload;
using NLog;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.Domain.LargeFileUpload;

public class LargeFileUploadProcessor : ILargeFileUploadProcessor
{
    /// <summary>
    /// Five hours, used both as the signed URL lifetime and as the stored expiration.
    /// </summary>
    private readonly TimeSpan _expireInHours;

    private static readonly NLog.Logger _logger = LogManager.GetLogger("Domain.LargeFileUploadProcessor");

    private readonly ILargeFileUploadRepository _repository;

    private readonly IEventsPublisher _eventsPublisher;

    public LargeFileUploadProcessor(
        ILargeFileUploadRepository repository,
        IEventsPublisher eventsPublisher)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
        _expireInHours = TimeSpan.FromHours(5);
    }

    public void Upload(ILargeFileStorageService storageService, Guid id, FileInfo reportFile, bool deleteFileAfterUpload = false)
    {
        ThrowIf.Argument.IsNull(storageService, nameof(storageService));
        ThrowIf.Argument.IsEmpty(id, nameof(id));
        ThrowIf.Argument.IsNull(reportFile, nameof(reportFile));

        // Example: a file named report.csv gives files/<id>/report.csv.
        var objectName = GetObjectName(id, reportFile.Name);
        var signedUrl = string.Empty;

        var filePath = reportFile.FullName;

        Task.Run(async () =>
        {
            _logger.Trace("Uploading {objectName} to cloud storage", objectName);

            bool uploaded;
            using (var fileStream = File.OpenRead(filePath))  // FileStream has no DisposeAsync on .NET Framework
            {
                // The content type is fixed, and the stream is closed before the signed URL is
                // requested.
                uploaded = storageService.UploadFile(objectName, "application/octet-stream", fileStream);
            }

            if (uploaded)
            {
                // Computed before the URL is generated, so the stored expiration is never later
                // than the URL's own expiry.
                var expirationDate = DateTime.UtcNow.Add(_expireInHours);

                signedUrl = await storageService.GenerateSignedUrl(objectName, _expireInHours);

                // The manager reuses an upload only if this Ready row is present, so the update
                // comes before the event.
                _repository.Update(
                    id: id,
                    state: LargeFileUploadState.Ready,
                    signedUrl: signedUrl,
                    objectName: objectName,
                    expirationDate: expirationDate);

                await _eventsPublisher.PublishLargeFileUploadCompleted(
                    new LargeFileUploadCompletedRequest
                    {
                        Id = id.ToString(),
                        State = LargeFileUploadState.Ready,
                        SignedUrl = signedUrl,
                        FileName = reportFile.Name
                    });

                _logger.Trace("Uploaded {objectName} to cloud storage", objectName);

                // A failed delete is only logged, so it does not turn a finished upload into an
                // error.
                if (deleteFileAfterUpload)
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(ex, "Failed to delete temporary upload file {filePath}", filePath);
                    }
                }
            }
            else
            {
                // Throwing faults the task, which sends control to the continuation's Error
                // handling.
                throw new LargeFileUploadException("Failed to upload large file to cloud storage");
            }
        }).ContinueWith(async task =>
        {
            // Any exception in the task counts here, including one from the update or the publish.
            // So a row already set to Ready can be overwritten with Error.
            if (task.IsFaulted)
            {
                _logger.Error(task.Exception, "Error uploading large file.");

                // With no object name, the manager's stale cleanup removes only this row and makes
                // no cloud delete.
                _repository.Update(
                    id: id,
                    state: LargeFileUploadState.Error,
                    signedUrl: null,
                    objectName: null);

                await _eventsPublisher.PublishLargeFileUploadCompleted(
                    new LargeFileUploadCompletedRequest
                    {
                        Id = id.ToString(),
                        State = LargeFileUploadState.Error,
                    });

                if (deleteFileAfterUpload)
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(ex, "Failed to delete temporary upload file {filePath}", filePath);
                    }
                }
            }
        });
    }

    /// <summary>
    /// Only checks the arguments and forwards the call to the storage service.
    /// </summary>
    public async Task Delete(ILargeFileStorageService storageService, string objectName)
    {
        ThrowIf.Argument.IsNull(storageService, nameof(storageService));
        ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

        await storageService.DeleteFile(objectName);
    }

    public static string GetObjectName(Guid id, string name)
    {
        // Path.Combine uses backslashes on Windows; the Replace makes the object name use forward
        // slashes on every platform.
        return Path.Combine("files", id.ToString(), name).Replace('\\', '/');
    }
}
