/*
 * Downloads the content of one stored version of a drive item through Microsoft Graph, and maps
 * CSOM list items into internal items. DownloadDocumentStream resolves the drive id lazily, reads
 * the version's metadata, and then picks a path by the size Graph reports. Versions under 10 MB
 * are read in one Graph content call and handed to WebRequestHelper. Larger ones take a download
 * URI from the Location header of the raw content response and are fetched in ranged pieces over a
 * shared HttpClient into a hashing crypto stream. SharePointItemMapper is a separate static helper
 * that copies a ListItem's fields into an InternalSharePointItem.
 */
using Microsoft.Kiota.Abstractions;
using Microsoft.SharePoint.Client;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Exceptions;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using drive = Microsoft.Graph.Drives.Item.Items.Item.Versions;

internal sealed class GraphVersionDownloader : GraphClientBase, IDocumentDownloader
{
  // 10 MB
  private const long SmallFileThreshold = 10485760;
  /// <summary>
  /// Each ranged request of the large-file path covers this many bytes, the same 10 MB as the
  /// small-file cutoff.
  /// </summary>
  private const long LargeFilePieceSize = 10485760;
  /// <summary>
  /// Static and shared by every instance; the constructor creates it only once, so the timeout from
  /// the first instance's configuration applies to all later instances.
  /// </summary>
  private static HttpClient _httpClient;
  private readonly WebRequestHelper _webRequestHelper;
  private readonly ConcurrentHashSet<string> _permissionsCache = new ConcurrentHashSet<string>();

  private static readonly Logger Logger = LogManager.GetLogger(nameof(GraphVersionDownloader));

  /// <summary>
  /// Returns the set itself rather than a copy, so callers read and add to the same set this
  /// instance holds.
  /// </summary>
  public ConcurrentHashSet<string> GetSeenKeys()
  {
    return _permissionsCache;
  }

  /// <summary>The drive (document library) being exported; its exporter knows it once the library is opened.</summary>
  private readonly Func<string> _driveId;

  public GraphVersionDownloader(IConfigurationResolver config, Func<string> driveId) : base(config)
  {
    _driveId = driveId;
    _webRequestHelper = new WebRequestHelper(configurationResolver.Configuration);

    // Later instances return here and reuse the client made by the first one.
    if (_httpClient is not null)
      return;

    _httpClient = new HttpClient
    {
      Timeout = TimeSpan.FromMilliseconds(configurationResolver.MicrosoftGraphTimeout)
    };
  }

  public async Task<Stream> DownloadDocumentStream(InternalDocument sharePointItem, string path)
  {
    // The delegate is invoked on every download, so the drive id is read at call time rather than
    // at construction.
    return await GetFileItemStream(sharePointItem, path, _driveId?.Invoke());
  }

  private async Task<Stream> GetFileItemStream(InternalDocument sharePointItem, string path, string driveId)
  {
    SharePointHelper.LogStreamFlow(GraphVersionDownloader.Logger, sharePointItem.Id, "GetVersionContentAsync - Started!");

    // retrieve Item with GetItem to check for item size and to make sure the item still exists
    drive.Item.DriveItemVersionItemRequestBuilder itemRequestBuilder = GetApplicationClient().Drives[driveId].Items[sharePointItem.ParentFileId].Versions[sharePointItem.Version.Version];
    // Runs the async Graph call synchronously to read the version's metadata, mainly its Size,
    // which decides the download path below.
    var info = TaskHelper.ExecuteSyncTask(() => itemRequestBuilder.GetAsync(requestConfiguration: c =>
      {
        c.Options = new List<IRequestOption> { CreateRetryOption($"SPImporter_Info_{sharePointItem.Id}", 10, new List<HttpStatusCode> { HttpStatusCode.Forbidden }, null) };
      }));

    // A missing Size is treated as an unreadable version rather than assumed small.
    if (info.Size == null)
      throw new GraphItemStreamServiceException($"Could not fetch DriveItemVersion Information from Graph API for {sharePointItem.FileName}");

    Stream stream;
    // under 10MB is SimpleUpload
    if (info.Size < SmallFileThreshold)
    {
      // This check uses the item's own FileSize, not the Graph Size, so a version that Graph
      // reports as small can still be rejected here.
      if (sharePointItem.FileSize == 0)
        throw new GraphItemStreamServiceException($"File {sharePointItem.Title} from version {sharePointItem.Version.Version} is zero-length (0 bytes) and can not be exported.");

      using Stream itemStream = TaskHelper.ExecuteSyncTask(() => itemRequestBuilder.Content.GetAsync(requestConfiguration: c =>
        {
          c.Options = new List<IRequestOption> { CreateRetryOption($"SPImporter_Download_{sharePointItem.Id}", 10, null, null) };
        }));

      // The Graph content stream is disposed when this block ends, so the returned stream must not
      // need it after GetEncryptedHashStream returns.
      stream = _webRequestHelper.GetEncryptedHashStream(sharePointItem, itemStream, path);
    }
    // bigger than 10MB use Large File Download with Session URI
    else
    {
      // Sizes of 10485760 bytes and above land here, for example a 25,000,000-byte version.
      var downloadUri = GetLargeFileDownloadUri(itemRequestBuilder, sharePointItem);
      stream = await GetLargeFileStream(sharePointItem, path, downloadUri);
    }

    return stream;
  }

  /// <summary>
  /// Writes bytes start through end of the file into cryptoStream and retries the same range
  /// recursively on a flagged status; it returns the uri it was given, which the caller passes into
  /// the next piece.
  /// </summary>
  private async Task<string> GetFileItemStreamPartial(InternalDocument sharePointItem, string uri, long start, long end, HashedResettableCryptoStreamWrapper cryptoStream, int retryCount = 0)
  {
    var request = new HttpRequestMessage(HttpMethod.Get, uri);
    // RangeHeaderValue sends both ends inclusive, so 0 to 10485759 asks for exactly 10485760
    // bytes.
    request.Headers.Range = new RangeHeaderValue(start, end);
    request.Headers.UserAgent.ParseAdd(VersionHelper.GetUserAgent());

    // Goes through the raw shared HttpClient, not the Graph client, so no Graph retry option
    // applies; retries are handled below.
    var response = await _httpClient.SendAsync(request);

    // Enters the retry path when ShouldRetryStatus flags the status, given OK and PartialContent
    // as one list and Unauthorized as another.
    if (response is not null && ShouldRetryStatus(response.StatusCode, new List<HttpStatusCode> { HttpStatusCode.OK, HttpStatusCode.PartialContent }, new List<HttpStatusCode> { HttpStatusCode.Unauthorized }))
    {
      Logger.Trace("SharePoint Import HttpClient Response for Item {0} Version {1} Retry {2}. Status: {3}. Headers: {4}",
                   sharePointItem.Id,
                   sharePointItem.Version.Version,
                   retryCount,
                   response.StatusCode,
                   response.RequestMessage);

      // Each piece starts with retryCount 0, so a single piece gets up to MicrosoftGraphRetryCount
      // retries before the throw below.
      if (retryCount < configurationResolver.MicrosoftGraphRetryCount)
      {
        // https://learn.microsoft.com/en-us/graph/throttling?tabs=http

        retryCount++;
        var retryAfter = 0;

        // Only an integer Retry-After is used; any other form, such as an HTTP date, fails
        // int.TryParse and leaves 0.
        if (response.Headers?.TryGetValues("Retry-After", out var at) ?? false)
        {
          var retryAfterValue = at?.FirstOrDefault();
          if (!string.IsNullOrEmpty(retryAfterValue))
          {
            Logger.Trace("RetryAfter: {0}", retryAfterValue);
            if (!int.TryParse(retryAfterValue, out retryAfter))
            {
              Logger.Warn("Could not parse Retry-After Header. Using Exponential Backoff.");
              retryAfter = 0;
            }
          }
        }

        // The parsed Retry-After value, or 0 when absent or unparsable, goes to the delay helper
        // along with the attempt number and uri.
        ExponentialDelayHelper.ExponentialDelay(retryCount, uri, null, 180000, retryAfter);
      }
      else
      {
        Logger.Warn("Could not download file {0} Version {1} Size {2} after 5 retries. Downloaded pieces up to this point are corrupt and will be discarded!", sharePointItem.Id, sharePointItem.Version.Version, sharePointItem.FileSize);
        // The exception reaches GetLargeFileStream, whose catch disposes the partly written
        // stream.
        throw new GraphItemStreamServiceException("Could not download File after 5 Retries.");
      }

      // Repeats the identical range after the delay; an attempt that fails writes nothing, so each
      // range lands in the stream once.
      uri = await GetFileItemStreamPartial(sharePointItem, uri, start, end, cryptoStream, retryCount: retryCount);
    }
    else
    {
      // The whole piece, up to about 10 MB, is buffered in memory before it is written.
      var bytes = TaskHelper.ExecuteSyncTask(() => response.Content.ReadAsByteArrayAsync());
      // Pieces are appended in call order, which matches file order because GetLargeFileStream
      // awaits each piece before requesting the next.
      await cryptoStream.Stream.WriteAsync(bytes, 0, bytes.Length);

      Logger.Trace("Received Bytes {1} to {2} [Status: {3} / {4}] for {5}, {6}, {7}",
                   uri,
                   start,
                   end,
                   response.StatusCode,
                   response.ReasonPhrase,
                   sharePointItem.Id,
                   sharePointItem.Title,
                   uri);
    }

    return uri;
  }

  /// <summary>
  /// Builds the whole large version in one HashedResettableCryptoStreamWrapper at path, then
  /// rewinds it so the caller reads from the first byte.
  /// </summary>
  private async Task<Stream> GetLargeFileStream(InternalDocument sharePointItem, string path, string uri)
  {
    // Download File Pieces into one Decrypted Buffered Stream using the supplied webstream
    HashedResettableCryptoStreamWrapper cryptoStream = null;

    try
    {
      cryptoStream = new HashedResettableCryptoStreamWrapper(
        path,
        mireza.Migration.Core.FileHashUtils.GetType(configurationResolver.Configuration.MigrationPlatform),
        mireza.Migration.Core.FileHashUtils.GetImportType(configurationResolver.Configuration));

      var pieceSize = LargeFilePieceSize;
      var length = sharePointItem.FileSize;
      var start = 0L;

      // For a FileSize of 25,000,000 the loop asks for 0-10485759, 10485760-20971519 and
      // 20971520-25000000; for a FileSize of exactly 20971520 the third pass computes end equal to
      // start and stops.
      while (start <= length)
      {
        var end = Math.Min(start + pieceSize - 1, length);
        // This also ends the loop at once on a zero FileSize, where start and end are both 0.
        if (start >= end)
          break;

        uri = await GetFileItemStreamPartial(sharePointItem, uri, start, end, cryptoStream, 0);
        start += pieceSize;
      }

      cryptoStream.Stream.Seek(0, SeekOrigin.Begin);
      return cryptoStream.Stream;
    }
    catch (Exception)
    {
      // On any failure the partial stream is disposed before the rethrow, so a half-written stream
      // is never returned.
      cryptoStream?.Stream?.Dispose();
      throw;
    }
  }

  /// <summary>
  /// Gets the download address for a version by capturing the raw content response instead of
  /// letting Graph return the body.
  /// </summary>
  private string GetLargeFileDownloadUri(drive.Item.DriveItemVersionItemRequestBuilder builder, InternalDocument sharePointItem)
  {
    string downloadUri;

    try
    {
      // NativeResponseHandler stores the unparsed HttpResponseMessage in Value, which lets the
      // Location header be read below.
      var handler = new NativeResponseHandler();
      TaskHelper.ExecuteSyncTask(() => builder.Content.GetAsync(requestConfiguration: c =>
        {
          c.Options = new List<IRequestOption>
          {
            CreateRetryOption($"SPImporter_Largefile_DownloadUri_{sharePointItem.Id}", 10, null, null),
            new ResponseHandlerOption { ResponseHandler = handler }
          };
        }));

      // If no HttpResponseMessage was captured, this throw is caught below and rewrapped with the
      // item title and version.
      if (handler.Value is not HttpResponseMessage httpResponseMessage)
      {
        throw new GraphItemStreamServiceException("Large File Upload Error - Get DownloadURI failed.");
      }

      // A response without Location ends in the catch below, which wraps every exception in
      // GraphItemStreamServiceException.
      downloadUri = httpResponseMessage.Headers.Location.OriginalString;
    }
    catch (Exception ex)
    {
      throw new GraphItemStreamServiceException($"Error fetching Item Stream URI from Graph API for {sharePointItem.Title} from version {sharePointItem.Version.Version}", ex);
    }

    if (string.IsNullOrEmpty(downloadUri))
      throw new GraphItemStreamServiceException($"File {sharePointItem.Title} from version {sharePointItem.Version.Version} has no download URI: {sharePointItem.FileName}");

    return downloadUri;
  }
}


internal static class SharePointItemMapper
{
  /// <summary>
  /// Copies one CSOM ListItem into an InternalSharePointItem; s needs its File or Folder loaded to
  /// match its type, plus the fields named by OneDriveConstants and ParentUniqueId.
  /// </summary>
  public static InternalSharePointItem CreateInternalItem(Configuration configuration, List<RoleAssignment> roleAssignments, ListItem s, bool hasUniqueRoleAssignments, Microsoft.SharePoint.Client.ObjectSharingSettings objectSharingSettings)
  {
    var item = new InternalSharePointItem(configuration, null)

    {
      // Basic Fields all Platforms
      HasUniqueRoleAssignments = hasUniqueRoleAssignments,
      ItemId = s.Id,
      SharePointRoleAssignment = OneDriveHelper.RoleAssignments(roleAssignments),
      IsFolder = s.FileSystemObjectType == FileSystemObjectType.Folder,
      Created = Convert.ToDateTime(s[OneDriveConstants.Created]).ToUniversalTime(),
      LastModified = Convert.ToDateTime(s[OneDriveConstants.LastModified]).ToUniversalTime(),
      UniqueId = s[OneDriveConstants.UniqueId].ToString(),
    };

    // Non-file items get CheckOutType.None, so s.File is touched only for files.
    item.CheckOutType = s.FileSystemObjectType == FileSystemObjectType.File ? (int)s.File.CheckOutType : (int)CheckOutType.None;

    item.ObjectSharingSettings = new mireza.Migration.Core.ObjectSharingSettings() { ObjectSharingInformation = OneDriveHelper.BuildObjectSharingInformation(objectSharingSettings) };
    // Any type other than File reads its Name and ServerRelativeUrl from s.Folder.
    item.Name = s.FileSystemObjectType == FileSystemObjectType.File ? s.File.Name : s.Folder.Name;
    item.ServerRelativeUrl = s.FileSystemObjectType == FileSystemObjectType.File ? s.File.ServerRelativeUrl : s.Folder.ServerRelativeUrl;
    // Folders and other non-file items report a size of 0.
    item.FileSize = s.FileSystemObjectType == FileSystemObjectType.File ? s.File.Length : 0;

    // Skipped for DOCLIB_OD. Otherwise the ParentUniqueId field is lowercased with its braces
    // removed, and an empty string is used when the field is missing.
    if (configuration.MigrationPlatform != MigrationPlatformExport.DOCLIB_OD)
      item.ParentId = s.FieldValuesAsText["ParentUniqueId"] != null ? s.FieldValuesAsText["ParentUniqueId"].ToLower().Trim('{', '}') : string.Empty;

    // Depth is derived from ServerRelativeUrl, so that value must be set first.
    item.FolderDepth = PathHelper.GetFolderDepth(item.ServerRelativeUrl);

    return item;
  }
}
