/*
 * Uploads an environment scan report file to a storage service in the background, then records the
 * outcome and announces it. On success the upload is signed for a limited time. The URL and expiry
 * are stored in the upload repository under the report id, and a completion event carrying the URL
 * is published. Any failure along that path marks the record as Error and publishes an Error
 * event. Deletion and object-name building give callers the same storage layout that uploads use.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Google.EnvironmentScan;
using NLog;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Common;

namespace PoweredBy.Domain.EnvironmentScan
{
    public class EnvironmentScanReportProcessor : IEnvironmentScanReportProcessor
    {
        private static readonly Logger Log = LogManager.GetLogger("EnvironmentScanReportProcessor");

        /// <summary>
        /// Lifetime of the signed download URL, fixed at five hours by the constructor.
        /// </summary>
        private readonly TimeSpan _signedExpiry;
        private readonly IScanReportUploadRepository _repository;
        private readonly IEventsPublisher _eventsPublisher;

        public EnvironmentScanReportProcessor(IScanReportUploadRepository repository,
            IEventsPublisher eventsPublisher)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
            _signedExpiry = TimeSpan.FromHours(5);
        }

        /// <summary>
        /// Returns as soon as the background task is queued, so callers never see upload errors
        /// directly; they learn the result only through the repository state and the published
        /// event.
        /// </summary>
        public void Upload(IEnvironmentReportStorageService storageService, Guid id, FileInfo reportFile)
        {
            ThrowIf.Argument.IsNull(storageService, nameof(storageService));
            ThrowIf.Argument.IsEmpty(id, nameof(id));
            ThrowIf.Argument.IsNull(reportFile, nameof(reportFile));

            // The storage object name is built before the task starts, so the same name is used
            // for the upload, the signed URL and the stored record.
            string objectName = GetObjectName(id, reportFile.Name);
            string signedUrl = string.Empty;

            Task.Run(async () =>
            {
                Log.Trace("Uploading {0} target scan report started.", objectName);

                using (var fileStream = File.OpenRead(reportFile.FullName))
                {
                    bool isSuccess = storageService.UploadFile(objectName, Constants.ContentTypes.ApplicationOctetStream, fileStream);

                    if (isSuccess)
                    {
                        // Expiry is taken from the clock before the URL is requested, so the
                        // stored expiry is never later than the URL's real expiry.
                        DateTime signedExpiryTime = DateTime.UtcNow.Add(_signedExpiry);

                        signedUrl = await storageService.GenerateSignedUrl(objectName, _signedExpiry);

                        _repository.Update(id, ScanReportUploadState.Finished, signedUrl, objectName, signedExpiryTime);

                        await _eventsPublisher.PublishEnvScanReportUploadCompleted(new EnvScanReportUploadCompletedRequest
                        {
                            Id = id.ToString(),
                            State = ScanReportUploadState.Finished,
                            SignedUrl = signedUrl,
                            ReportName = reportFile.Name
                        });

                        Log.Trace("Uploading {0} target scan report finished.", objectName);
                    }
                    else
                        throw new EnvironmentScanException("Uploading target scan report failed.");
                }
            }).ContinueWith(async t =>
            {
                // The continuation runs on every completion, so successful runs leave here and
                // only faulted ones are recorded as errors. A failure in the repository update or
                // the event publish also lands here.
                if (!t.IsFaulted)
                    return;

                Log.Error(t.Exception, "Generating signed url for target scan report failed.");
                // URL, object name and expiry are cleared so an errored record keeps no link to a
                // partial upload.
                _repository.Update(id, ScanReportUploadState.Error, null, null, null);
                await _eventsPublisher.PublishEnvScanReportUploadCompleted(new EnvScanReportUploadCompletedRequest
                {
                    Id = id.ToString(),
                    State = ScanReportUploadState.Error
                });
            });
        }

        public async Task Delete(IEnvironmentReportStorageService storageService, string objectName)
        {
            ThrowIf.Argument.IsNull(storageService, nameof(storageService));
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

            await storageService.DeleteFile(objectName);
        }

        public static string GetObjectName(Guid id, string name)
        {
            // Backslashes from Path.Combine are turned into forward slashes, giving storage keys
            // such as "<scan path>/<id>/report.xlsx" on any platform.
            return Path.Combine(Constants.Gcp.GcpEnvironmentScanPath, id.ToString(), name).Replace('\\', '/');
        }
    }
}
