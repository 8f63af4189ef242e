/*
 * Declares large file uploads and a stale data watcher; implementations must also be disposable.
 */
using System;
using MelveVia.Grpc.Common.Models;

namespace PoweredBy.Domain.LargeFileUpload;

public interface ILargeFileUploadManager : IDisposable
{
    void RunStaleDataWatcher();

    UploadLargeFileStatus UploadFile( UploadLargeFileRequest request );
}
