/*
 * Downloads a document's content from a drive through Microsoft Graph and returns it as a stream
 * wrapped by the content-hashing helpers. DownloadDocumentStream addresses the item by driveId and
 * OriginalLocation. It then fetches the item's metadata to record its QuickXorHash and picks a
 * path by size. Items under 10 MiB are read in one Graph content request. Larger ones are fetched
 * in ranged GET requests against the item's download URL and appended to a temp-file-backed
 * wrapper. Ranged requests share one static HttpClient and retry recursively, and on Unauthorized
 * they look up a fresh download URL through the shares endpoint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Exceptions;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using Microsoft.Kiota.Abstractions;
using NLog;
using Microsoft.Graph.Drives.Item.Items.Item;

internal sealed class GraphFolderStreamReader : GraphClientBase, IDocumentDownloader
{
    /// <summary>
    /// Shared by all instances. The first constructor call creates it with that resolver's Graph
    /// timeout, and later instances skip creation and keep it.
    /// </summary>
    private static HttpClient httpClient;
    private readonly WebRequestHelper webRequestHelper;
    /// <summary>
    /// GetSeenKeys hands out this same instance, so additions by any caller are visible to every
    /// holder of this reader.
    /// </summary>
    private readonly ConcurrentHashSet<string> driveIdHashSet = new ConcurrentHashSet<string>();
    private static readonly Logger DriveItemStreamAdapterLogger = LogManager.GetLogger("DriveItemStreamAdapter");

    public GraphFolderStreamReader(IConfigurationResolver resolver) : base(resolver)
    {
        webRequestHelper = new WebRequestHelper(configurationResolver.Configuration);
        if (httpClient != null)
        {
            return;
        }

        httpClient = new HttpClient { Timeout = TimeSpan.FromMilliseconds(configurationResolver.MicrosoftGraphTimeout) };
    }

    /// <inheritdoc />
    public ConcurrentHashSet<string> GetSeenKeys()
    {
        return driveIdHashSet;
    }

    /// <inheritdoc />
    public async Task<Stream> DownloadDocumentStream(InternalDocument internalDocument, string driveId)
    {
        // Always requests the default MIME type, which only reaches the stream-wrapping helpers
        // further down.
        return await GetDriveItemContentStream(internalDocument, Constants.DefaultMimeType, driveId);
    }

    private async Task<Stream> GetDriveItemContentStream(InternalDocument internalDocument, string mimeType, string driveId)
    {
        SharePointHelper.LogStreamFlow(DriveItemStreamAdapterLogger, internalDocument.Id, "GetDriveItemContentStream", null);

        // Only a request builder; no request is sent until GetAsync or Content.GetAsync runs on
        // it.
        var graphDriveItem = GetApplicationClient().Drives[driveId].Items[internalDocument.OriginalLocation];
        var stream = await GetFileContentFromDriveItem(graphDriveItem, internalDocument, mimeType);

        return stream;
    }

    private string EncodeSharingUrl(string url)
    {
        // Base64 of the URL's UTF-8 bytes, made URL-safe by mapping '/' to '_' and '+' to '-' and
        // dropping '=' padding, then prefixed with a table string; e.g. "ab+/cd==" becomes
        // "ab-_cd".
        string base64Value = Convert.ToBase64String(Encoding.UTF8.GetBytes(url));
        return StringTable.GetString(-1728265673) + base64Value.Replace('/', '_').Replace('+', '-').TrimEnd('=');
    }

    private Stream GetStreamFromGraphDriveItem(DriveItemItemRequestBuilder driveItem, InternalDocument internalDocument, string mimeType)
    {
        // Checks the size recorded on the document, not the Graph item's size, so a zero there
        // fails before any request is made.
        if (internalDocument.FileSize == 0)
        {
            throw new GraphItemStreamServiceException("Can't get content from File with Zero file size, file name: " + internalDocument.FileName + StringTable.GetString(-1728265252));
        }

        Stream stream;
        // The raw content stream is disposed on leaving the using block, after
        // GetEncryptedHashStream has already returned its result.
        using (var currentStream = TaskHelper.ExecuteSyncTask<Stream>(() => driveItem.Content.GetAsync(requestConfiguration =>
        {
            requestConfiguration.Options = new List<IRequestOption>()
            {
                CreateRetryOption(StringTable.GetString(-1728263823) + internalDocument.Id, 10, null, null)
            };
        })))
        {
            stream = webRequestHelper.GetEncryptedHashStream(internalDocument, currentStream, mimeType, false);
        }

        return stream;
    }

    private async Task<Stream> GetFileContentFromDriveItem(DriveItemItemRequestBuilder driveItem, InternalDocument internalDocument, string mimeType)
    {
        SharePointHelper.LogStreamFlow(DriveItemStreamAdapterLogger, internalDocument.Id, "GetFileContentFromDriveItem", null);

        // Metadata is fetched synchronously first, and its QuickXorHash is stored on the document
        // so GetStreamFromLink can compare it with the hash of the downloaded bytes.
        var graphDriveItem = TaskHelper.ExecuteSyncTask(() => driveItem.GetAsync(requestConfiguration =>
        {
            requestConfiguration.Options = new List<IRequestOption>() { CreateRetryOption(StringTable.GetString(-1728263851) + internalDocument.Id, 10, null, null) };
        }));
        string sourceContentHash = graphDriveItem.File?.Hashes?.QuickXorHash;
        internalDocument.SourceContentHash = sourceContentHash;

        if (graphDriveItem.Size == null)
        {
            throw new GraphItemStreamServiceException("Drive Item has null size, fileName: " + internalDocument.FileName);
        }
        else if (graphDriveItem.Size.Value < 10485760L)
        {
            var stream = GetStreamFromGraphDriveItem(driveItem, internalDocument, mimeType);

            return stream;
        }
        else if (graphDriveItem.AdditionalData.TryGetValue("@microsoft.graph.downloadUrl", out var downloadUrl) == true && downloadUrl is string)
        {
            var fileStream = await GetStreamFromLink(internalDocument, mimeType, downloadUrl.ToString());

            return fileStream;
        }
        else
        {
            throw new GraphItemStreamServiceException("Failed to get microsoft_graph_downloadUrl, fileName: " + internalDocument.FileName);
        }
    }

    private async Task<Stream> GetStreamFromLink(InternalDocument internalDocument, string mimeType, string url)
    {
        HashedResettableCryptoStreamWrapper hashedStreamWrapper = null;

        try
        {
            // The chunks are written to a temporary file of the wrapper's own.
            hashedStreamWrapper = new HashedResettableCryptoStreamWrapper(
                System.IO.Path.GetTempFileName(),
                FileHashUtils.GetType(configurationResolver.Configuration.MigrationPlatform),
                FileHashUtils.GetImportType(configurationResolver.Configuration));

            long chunkByteSizeMax = 10485760L; // 10 mB
            long chunkByteSizeMin = 0; // Start
            long fileLength = internalDocument.FileSize;


            // Chunk ends come from FileSize, not the Graph size. For FileSize 25,000,000 the
            // ranges are 0–10485759, 10485760–20971519 and 20971520–25000000. The next start,
            // 31457280, exceeds the length and ends the loop.
            while (chunkByteSizeMin <= fileLength)
            {
                long byteMin = chunkByteSizeMin;
                long byteMax = Math.Min(byteMin + chunkByteSizeMax - 1, fileLength);

                // Stops when the computed end does not pass the start, for example a start equal
                // to the file length.
                if (byteMin >= byteMax)
                {
                    break;
                }

                // The returned URL replaces the current one, so a URL refreshed after Unauthorized
                // serves every later chunk.
                url = await FetchChunkContentAndWriteToStreamAsync(internalDocument, url, byteMin, byteMax, hashedStreamWrapper, 0);

                chunkByteSizeMin += chunkByteSizeMax;
            }

            // Skipped when Graph gave no hash; otherwise any mismatch with the wrapper's computed
            // SourceHash aborts the download.
            if (!string.IsNullOrEmpty(internalDocument.SourceContentHash) && internalDocument.SourceContentHash != hashedStreamWrapper.SourceHash)
            {
                throw new HashedStreamException("Document content, has been corrupted comparing source(" + internalDocument.SourceContentHash + ") to destination hash " + hashedStreamWrapper.SourceHash);
            }

            internalDocument.DestinationContentHash = hashedStreamWrapper.DestinationHash;
            // Rewound because writing the chunks left the position at the end; the caller receives
            // and owns this stream.
            hashedStreamWrapper.Stream.Seek(offset: 0, SeekOrigin.Begin);

            return hashedStreamWrapper.Stream;
        }
        catch (Exception)
        {
            // Any failure, including the hash mismatch, disposes the wrapper's stream before
            // rethrowing, so no partly written stream is handed out.
            hashedStreamWrapper?.Stream?.Dispose();
            throw;
        }
    }

    private async Task<string> FetchChunkContentAndWriteToStreamAsync(InternalDocument internalDocument, string url, long byteMin, long byteMax, HashedResettableCryptoStreamWrapper hashedStreamWrapper, int deep)
    {
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);

        // A RangeHeaderValue end is inclusive, so byteMin 0 and byteMax 10485759 ask for exactly
        // 10485760 bytes.
        request.Headers.Range = new RangeHeaderValue(byteMin, byteMax);
        request.Headers.UserAgent.ParseAdd(VersionHelper.GetUserAgent());

        var response = await httpClient.SendAsync(request: request);

        // OK and PartialContent go to ShouldRetryStatus as one list and Unauthorized as another. A
        // true result enters the retry branch; otherwise the body is taken as chunk content.
        if (response != null && ShouldRetryStatus(response.StatusCode, new List<HttpStatusCode> { HttpStatusCode.OK, HttpStatusCode.PartialContent }, new List<HttpStatusCode> { HttpStatusCode.Unauthorized }))
        {
            DriveItemStreamAdapterLogger.Trace(StringTable.GetString(-1728263930), internalDocument.Id, deep, StringTable.GetString(-1728262479), response.StatusCode, response.RequestMessage);

            // deep counts attempts for this chunk only, since each chunk starts at 0. Once it
            // reaches MicrosoftGraphRetryCount, the download fails.
            if (deep < configurationResolver.MicrosoftGraphRetryCount)
            {
                deep++;

                // On Unauthorized, a new download URL is looked up by encoding StreamLocation as a
                // sharing id and reading that shared item. A missing or empty URL throws.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    string shareId = EncodeSharingUrl(internalDocument.StreamLocation);
                    var sharedDriveItem = TaskHelper.ExecuteSyncTask(() => GetApplicationClient().Shares[shareId].DriveItem.GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.Options = new List<IRequestOption>() { CreateRetryOption(StringTable.GetString(-1728263919) + internalDocument.Id, 10, null, null) };
                    }));

                    if (!sharedDriveItem.AdditionalData.TryGetValue("@microsoft.graph.downloadUrl", out var downloadUrl))
                    {
                        throw new GraphItemStreamServiceException("Failed to get microsoft_graph_downloadUrl, fileName: " + internalDocument.FileName);
                    }

                    DriveItemStreamAdapterLogger.Trace<string, object>(StringTable.GetString(-1728262491), url, downloadUrl);

                    url = downloadUrl != null ? (string)downloadUrl : string.Empty;
                    if (string.IsNullOrEmpty(url))
                    {
                        throw new GraphItemStreamServiceException(StringTable.GetString(-1728262185) + internalDocument.Id + StringTable.GetString(-1728262167) + internalDocument.FileName);
                    }
                }

                int retryAfter = 0;
                // A delay value is read from a response header named by the string table. A
                // missing, empty or non-integer value leaves retryAfter at 0.
                if (response.Headers != null && response.Headers.TryGetValues(StringTable.GetString(-1728262248), out var headerValues))
                {
                    string retryAfterValue = headerValues?.FirstOrDefault();
                    if (!string.IsNullOrEmpty(retryAfterValue))
                    {
                        DriveItemStreamAdapterLogger.Trace(StringTable.GetString(-1728262262), retryAfterValue);
                        if (!int.TryParse(retryAfterValue, out retryAfter))
                        {
                            DriveItemStreamAdapterLogger.Warn(StringTable.GetString(-1728262316));
                            retryAfter = 0;
                        }
                    }
                }

                // Waits before the next attempt, passing deep as the step, 180000 as the cap
                // argument and the header value.
                ExponentialDelayHelper.ExponentialDelay(deep, url, null, 180000, retryAfter);
            }
            else
            {
                DriveItemStreamAdapterLogger.Warn<string, string, long>(StringTable.GetString(-1728262303), StringTable.GetString(-1728262479), internalDocument.Id, internalDocument.FileSize);
                throw new GraphItemStreamServiceException(StringTable.GetString(-1728262969));
            }

            // Retries the same range by recursion with the incremented deep and the possibly new
            // URL, and that URL flows back to GetStreamFromLink.
            return TaskHelper.ExecuteSyncTask<string>(() => FetchChunkContentAndWriteToStreamAsync(internalDocument, url, byteMin, byteMax, hashedStreamWrapper, deep));
        }

        // The whole chunk body, up to 10 MiB, is buffered in memory and then appended to the
        // wrapper stream. Appending means chunks must arrive in order, so they are fetched one
        // after another.
        var chunkContent = TaskHelper.ExecuteSyncTask<byte[]>(() => response.Content.ReadAsByteArrayAsync());
        TaskHelper.ExecuteSyncTask(() => hashedStreamWrapper.Stream.WriteAsync(chunkContent, 0, chunkContent.Length));

        DriveItemStreamAdapterLogger.Trace(StringTable.GetString(-1728263022), StringTable.GetString(-1728262701), byteMin, byteMax, response.StatusCode, response.ReasonPhrase, internalDocument.Id, internalDocument.FileName, url);

        return url;
    }
}
