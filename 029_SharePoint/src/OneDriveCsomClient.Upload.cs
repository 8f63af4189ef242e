/*
 * Uploads one file's content to a SharePoint document library path through CSOM and returns the
 * result built by SharePointHelper.BuildFile. A file of at most 10,485,760 bytes is sent in one
 * AddUsingPath call. A larger file is first created empty, then sent as a StartUpload chunk,
 * ContinueUpload chunks through ContinueUploadChunk, and a FinishUpload chunk, all under
 * spUploadSessionId. lastOffset carries the server-returned offset from each call to the next.
 * Failures are retried recursively up to configurationResolver.RetryCount: the whole file restarts
 * from byte 0, while ContinueUploadChunk retries only its own chunk and hands any refreshed
 * context and file back through ref parameters.
 */
using mireza.Common.Exceptions;
using static mireza.Common.ThrowIf;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using File = Microsoft.SharePoint.Client.File;

internal sealed partial class OneDriveCsomClient : SharePointRequestBase, IOneDriveCsom
{
    public FileCsom UploadFileChunk(string destinationConnectionId, InternalDocument file, Stream stream,
        IDisposableSourceStream sourceStream, string resource, Guid spUploadSessionId, string authorName,
        string modifiedAuthorName, int retryCount = 0)
    {
        Argument.IsEmpty(destinationConnectionId, nameof(destinationConnectionId));
        Argument.IsNull(file, nameof(file));
        Argument.IsEmpty(resource, nameof(resource));
        Argument.IsNull(spUploadSessionId, nameof(spUploadSessionId));

        ClientContext clientContext = null;

        // Rewinds so that every call, including a recursive retry, reads the content from its
        // first byte.
        stream.Seek(0, SeekOrigin.Begin);
        try
        {
            logger2.Debug("Uploading file {fileId}({resource}) to {sharepointResource}", file.Id, spUploadSessionId, resource);
            clientContext = GetAuthenticatedContext(destinationConnectionId);
            var web = clientContext.Web;
            var uploadedFolder = web.GetFolderByServerRelativePath(ResourcePath.FromDecodedUrl(SharePointPathHelper.GetParentPath(resource)));
            var resourcePath = ResourcePath.FromDecodedUrl(resource);
            File uploadingFile = null;
            var fileLength = file.FileSize;
            // The buffer size is both the chunk size and the single-request limit checked below,
            // so any file taking the chunked path needs at least two reads.
            var buffer = new byte[10485760];
            byte[] remainderBuffer = null;
            long lastOffset = 0;
            long chunkBytesOffset = 0;
            // lastChunk starts true and is cleared once the StartUpload branch has run, so that
            // branch runs only on the first read.
            var lastChunk = true;
            var lastChunkDetected = false;

            if (fileLength <= 10485760)
            {
                using MemoryStream fileMemoryStream = new();
                stream.CopyTo(fileMemoryStream);
                fileMemoryStream.Seek(0, SeekOrigin.Begin);
                // Overwrite lets a retry replace a file left by an earlier attempt.
                var result = uploadedFolder.Files.AddUsingPath(resourcePath, new FileCollectionAddParameters { Overwrite = true }, fileMemoryStream);
                SetListItemFields(file, authorName, modifiedAuthorName, result.ListItemAllFields);

                // Only the properties named here are fetched by the ExecuteQuery that follows.
                clientContext.Load(result, pFile => pFile.ListItemAllFields.Id, pFile => pFile.ServerRelativeUrl,
                    pFile => pFile.Versions, pFile => pFile.LinkingUrl, pFile => pFile.ServerRelativePath,
                    pFile => pFile.UniqueId, pFile => pFile.Length);
                clientContext.ExecuteQuery();

                return SharePointHelper.BuildFile(result);
            }

            int bytesRead;
            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                // chunkBytesOffset is the running byte total, compared with the declared FileSize.
                // For a 25,000,000-byte file: 10,485,760, then 20,971,520, then 25,000,000, which
                // reaches the size on the third read.
                chunkBytesOffset += bytesRead;
                if (chunkBytesOffset >= fileLength)
                {
                    lastChunkDetected = true;
                    // The final bytes are copied into an array of exactly bytesRead length,
                    // because the MemoryStream at FinishUpload wraps the whole array.
                    remainderBuffer = new byte[bytesRead];
                    Array.Copy(buffer, 0, remainderBuffer, 0, bytesRead);
                    logger2.Debug("lastChunkDetected {fileId} at {chunkBytesOffset} remainderBuffer.Length {remainderBufferLength}", resource, chunkBytesOffset, remainderBuffer.Length);
                }

                if (lastChunk)
                {
                    logger2.Debug("lastChunk {fileId}", resource);

                    using MemoryStream memoryStream = new();
                    // The empty stream creates a zero-length file that the chunked session then
                    // writes into; ExecuteQuery must run before StartUpload can target it.
                    uploadingFile = uploadedFolder.Files.AddUsingPath(resourcePath, new FileCollectionAddParameters { Overwrite = true }, memoryStream);
                    SetListItemFields(file, authorName, modifiedAuthorName, uploadingFile.ListItemAllFields);
                    clientContext.Load(uploadingFile, pFile => pFile.ListItemAllFields, pFile => pFile.ServerRelativeUrl, pFile => pFile.Versions, pFile => pFile.LinkingUrl, pFile => pFile.ServerRelativePath, pFile => pFile.UniqueId, pFile => pFile.Length);
                    clientContext.ExecuteQuery();

                    // StartUpload receives only the bytes read into the buffer. This is reached only when
                    // the file is larger than one chunk, so the first read fills the buffer unless
                    // the stream returns short reads.
                    using (MemoryStream memoryStream2 = new(buffer, 0, bytesRead))
                    {
                        var startUploadResult = uploadingFile.StartUpload(spUploadSessionId, memoryStream2);
                        clientContext.ExecuteQuery();

                        // The value returned by StartUpload becomes the offset that the next
                        // ContinueUpload or FinishUpload must use.
                        lastOffset = startUploadResult.Value;
                    }

                    lastChunk = false;
                }
                else if (lastChunkDetected)
                {
                    using MemoryStream memoryStream = new(remainderBuffer);
                    // FinishUpload returns the completed file, which replaces uploadingFile so
                    // that BuildFile sees the loaded properties and Length.
                    uploadingFile = uploadingFile.FinishUpload(spUploadSessionId, lastOffset, memoryStream);
                    clientContext.Load(uploadingFile, pFile => pFile.ListItemAllFields, pFile => pFile.ServerRelativeUrl, pFile => pFile.Versions, pFile => pFile.LinkingUrl, pFile => pFile.ServerRelativePath, pFile => pFile.UniqueId, pFile => pFile.Length);
                    clientContext.ExecuteQuery();
                    lastOffset = uploadingFile.Length;
                }
                else
                {
                    var chunkBuffer = buffer;
                    // On a short read the chunk is trimmed to bytesRead, because
                    // ContinueUploadChunk wraps the entire array it is given.
                    if (bytesRead < buffer.Length)
                    {
                        chunkBuffer = new byte[bytesRead];
                        Array.Copy(buffer, 0, chunkBuffer, 0, bytesRead);
                    }

                    // The ref arguments let a retry inside ContinueUploadChunk swap in a new
                    // context and file that later iterations and the final BuildFile then use.
                    ContinueUploadChunk(destinationConnectionId, ref clientContext, spUploadSessionId, ref uploadingFile, ref chunkBuffer, ref lastOffset, resource, 0);
                }

                logger2.Trace("uploading {lastOffset} chunk {fileSize} to {sharepointResource} chunk", lastOffset, spUploadSessionId);
            }

            logger2.Trace("upload {fileId} done!", resource);
            return SharePointHelper.BuildFile(uploadingFile);
        }
        catch (Exception ex)
        {
            HandleServerException(ex);
            // Retries restart the whole upload from offset 0 with the same session id, each one
            // counting against the same RetryCount.
            if (retryCount < configurationResolver.RetryCount)
            {
                retryCount++;

                // A server error with this exact code is not retried; it fails the migration at
                // once.
                if (ex is ServerException serverException && "-2147024809".Equals(serverException.ServerErrorCode.ToString()))
                {
                    throw new FailMigrationException(serverException.Message);
                }

                if (ex is WebException webException)
                {
                    HandleWebException(destinationConnectionId, retryCount, webException, null, null, null);

                    // On a 401 a freshly authenticated context is obtained before retrying.
                    if (((HttpWebResponse)webException?.Response)?.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        clientContext = GetAuthenticatedContext(destinationConnectionId);
                    }
                }

                // The retry needs the content from its start. A seekable stream is rewound, a
                // non-seekable one is reopened from sourceStream, and with neither available the
                // original exception is rethrown.
                if (stream.CanSeek)
                {
                    stream.Seek(0, SeekOrigin.Begin);
                }
                else if (sourceStream != null)
                {
                    logger2.Warn(ex, "Upload retry {retryCount} {sharepointResource} retry because {exceptionMessage}", retryCount, destinationConnectionId, ex.Message);
                    stream.Dispose();
                    stream = sourceStream.Stream(file, 0, 0);
                }
                else
                {
                    throw;
                }

                // The recursive call returns the file built by the successful attempt.
                return UploadFileChunk(destinationConnectionId, file, stream, sourceStream, resource, spUploadSessionId,
                    authorName, modifiedAuthorName, retryCount);
            }

            // Once the retries are used up, the failure is wrapped by CreateMigrationException.
            throw CreateMigrationException(ex);
        }
        finally
        {
            // Runs on every exit, so each attempt disposes the context it held, including after a
            // recursive retry returns.
            clientContext?.Dispose();
        }
    }

    /// <summary>
    /// Sends one middle chunk at lastOffset and, on success, advances lastOffset to the
    /// server-returned value. On failure it calls itself with the same buffer and the unchanged
    /// lastOffset, up to configurationResolver.RetryCount times.
    /// </summary>
    private void ContinueUploadChunk(string destinationConnectionId, ref ClientContext clientContext, Guid spUploadSessionId, ref File uploadingFile, ref byte[] buffer, ref long lastOffset, string resource, int retryCount)
    {
        try
        {
            using MemoryStream memoryStream = new(buffer);
            var startUploadResult = uploadingFile.ContinueUpload(spUploadSessionId, lastOffset, memoryStream);
            clientContext.ExecuteQuery();

            lastOffset = startUploadResult.Value;

            // A zero offset after a continued chunk is treated as a failure, so it falls into the
            // catch and is retried.
            if (lastOffset == 0)
            {
                throw new Exception("Fail to render startUploadResult " + resource);
            }
        }
        catch (Exception ex)
        {
            HandleServerException(ex);
            if (retryCount < configurationResolver.RetryCount)
            {
                retryCount++;

                if (ex is WebException webException)
                {
                    HandleWebException(destinationConnectionId, retryCount, webException, new List<HttpStatusCode> { HttpStatusCode.Unauthorized }, null, null);

                    // On a 401 both the context and the file object are replaced, because the old
                    // file belongs to the expired context.
                    if (((HttpWebResponse)webException.Response)?.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        clientContext = GetAuthenticatedContext(destinationConnectionId);

                        //file upload access denied might be because the context expired, so we need to get a new copy of the file to move forward
                        var fileServerRelativeUrl = ResourcePath.FromDecodedUrl(resource);
                        uploadingFile = clientContext.Web.GetFileByServerRelativePath(fileServerRelativeUrl);
                    }

                    logger2.Warn("chunk retry {retryCount} {resource} offset {offset} {exceptionMessage}", retryCount, spUploadSessionId, lastOffset, ex.Message);
                }

                // Only this chunk is resent, and lastOffset still holds the last successful offset
                // because it is assigned only after ExecuteQuery succeeds.
                ContinueUploadChunk(destinationConnectionId, ref clientContext, spUploadSessionId, ref uploadingFile, ref buffer, ref lastOffset, resource, retryCount);
                return;
            }

            // When the chunk retries are exhausted, the wrapped exception propagates to
            // UploadFileChunk's catch, which may restart the whole file.
            throw CreateMigrationException(ex);
        }
    }
}
