/*
 * Downloads one Google Drive file per call into a local stream for export. GetStream gives a
 * FileSourceStream a callback tied to a new temporary path. The callback runs GetDocumentStream,
 * which finds the file's download or export link, stores it on the InternalDocument, renews the
 * access token when needed and then calls DownloadStream. DownloadStream sends an authorized HTTP
 * GET, passes the body to WebRequestHelper to be stored as an encrypted, hashed stream, records
 * the stored size on the document and calls itself again on failure. Every download made through
 * one instance shares the same OAuth parameters, so a token renewed by one call is reused by the
 * next.
 */
namespace mireza.Migration.Google.Export
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Mime;
    using global::Google.Apis.Drive.v2;
    using global::Google.Apis.Drive.v2.Data;
    using global::Google.GData.Client;
    using global::mireza.Common;
    using global::mireza.Migration.Core;
    using NLog;
    using mireza.Migration.Core.Interfaces;
    using File = global::Google.Apis.Drive.v2.Data.File;

    /// <summary>The google drive file download service.</summary>
    internal class GoogleDriveFileDownloadService : ServiceBase
    {
        /// <summary>The target admin.</summary>
        private readonly string targetAdmin;

        /// <summary>The OAuth parameters.</summary>
        private readonly OAuth2Parameters oauthParameters;

        /// <summary>The drive service.</summary>
        private readonly DriveService driveService;

        /// <summary>The web request helper.</summary>
        private readonly WebRequestHelper webRequestHelper;

        /// <summary>Initializes a new instance of the <see cref="GoogleDriveFileDownloadService"/> class.</summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="drive">The drive.</param>
        /// <param name="targetAdmin">The target admin.</param>
        /// <param name="sourceUserName">Name of the source user.</param>
        /// <param name="useDelegateAdmin">if set to <c>true</c> [use delegate admin].</param>
        public GoogleDriveFileDownloadService(Configuration configuration, DriveService drive, string targetAdmin, string sourceUserName, bool useDelegateAdmin)
            : base(configuration)
        {
            // The Drive client is used only to fetch file metadata; the file bytes are fetched
            // over plain HTTP with the OAuth parameters built below.
            this.driveService = drive;
            this.targetAdmin = targetAdmin;

            // Built once for the source user, or for the delegated admin when useDelegateAdmin is
            // set, with the Drive scope. GetDocumentStream fills in and renews the access token on
            // this object before each download.
            this.oauthParameters = BuildAuthParameters(this._configuration, sourceUserName, useDelegateAdmin, DriveService.Scope.Drive);
            this.webRequestHelper = new WebRequestHelper(configuration);
        }

        /// <summary>The log.</summary>
        private static readonly Logger Log = LogManager.GetLogger(r.fu(-988726414));

        /// <summary>The get download link.</summary>
        /// <param name="driveFile">The drive file.</param>
        /// <param name="isGoogleDoc">The is google doc.</param>
        /// <returns>The <see cref="string"/>.</returns>
        private static string GetDownloadLink(File driveFile, ref bool isGoogleDoc)
        {
            // Five specific MIME types are treated as native documents that must be exported in a
            // converted format. Any other type uses the file's DownloadUrl. A file with no usable
            // link yields an empty string, which GetDocumentStream turns into a
            // DocumentExporterException.
            string mimeType = driveFile.MimeType;

            if (mimeType == r.fu(-988726443) || mimeType == r.fu(-988727161) || mimeType == r.fu(-988727060)
                || mimeType == r.fu(-988727078) || mimeType == r.fu(-988727285))
            {
                isGoogleDoc = true;
                return GetExportUrl(driveFile);
            }

            return string.IsNullOrEmpty(driveFile.DownloadUrl) ? string.Empty : driveFile.DownloadUrl;
        }

        /// <summary>The get export URL.</summary>
        /// <param name="driveFile">The drive file.</param>
        /// <returns>The export Url.</returns>
        private static string GetExportUrl(File driveFile)
        {
            // The target format comes from looking up the file's MIME type in
            // GoogleDriveBase.MimeTypeConversionMap; that format is then used as the key into the
            // file's ExportLinks.
            string exportLink = driveFile.ExportLinks[GoogleDriveBase.MimeTypeConversionMap[driveFile.MimeType]];

            return string.IsNullOrEmpty(exportLink) ? string.Empty : exportLink;
        }

        /// <summary>The get stream.</summary>
        /// <returns>The <see cref="IDisposableSourceStream"/>.</returns>
        public IDisposableSourceStream GetStream()
        {
            // A new Guid is appended to the application's temp folder, so two calls never get the
            // same path. The callback captures this path and passes it as the fallback location.
            string tempFolder = this._configuration.StorageContext.GetTempFolder(this._configuration.ApplicationName) + Guid.NewGuid();

            // FileSourceStream calls this delegate with the document and a byte range, and every
            // call starts the retry counter at zero.
            return new FileSourceStream(tempFolder, delegate(InternalDocument driveFile, long startByte, long endByte) { return this.GetDocumentStream(driveFile, startByte, endByte, tempFolder, 0); });
        }

        /// <summary>The get stream.</summary>
        /// <param name="document">The drive file.</param>
        /// <param name="startByte">The start byte.</param>
        /// <param name="endByte">The end byte.</param>
        /// <param name="fallBackLocation">The fall back location.</param>
        /// <param name="interation">The interation.</param>
        /// <returns>The <see cref="Stream"/>.</returns>
        /// <exception cref="DocumentExporterException">Missing export location</exception>
        private Stream GetDocumentStream(InternalDocument document, long startByte, long endByte, string fallBackLocation, int interation)
        {
            // The link is looked up only while StreamLocation is empty. Once it is set, later
            // calls for the same document reuse it and skip the metadata request.
            if (string.IsNullOrEmpty(document.StreamLocation))
            {
                Log.Debug(r.fu(-988727182) + document.Id);
                var request = this.driveService.Files.Get(document.OriginalLocation);
                request.SupportsTeamDrives = document.IsTeamDriveItem;

                // ReturnBehaviour.Null turns a 404 into a null result instead of an exception, so
                // a missing file reaches the explicit DocumentExporterException below.
                File driveFile = request.ExecuteWithRetry(this._configuration, new List<HttpStatusCode>
                {
                    HttpStatusCode.NotFound
                }, ReturnBehaviour.Null, document.OriginalLocation);

                if (driveFile == null)
                {
                    throw new DocumentExporterException(string.Format(r.fu(-988727203), document.Id));
                }

                // A file whose used quota is above zero and below 10,485,760 bytes (10 × 1024 ×
                // 1024) reaches WebRequestHelper with no fallback location. A null quota, zero, or
                // a size from that limit upward keeps it. For example, 2,000,000 bytes drops it
                // and 20,000,000 bytes keeps it.
                if (driveFile.QuotaBytesUsed != null && driveFile.QuotaBytesUsed > 0
                    && driveFile.QuotaBytesUsed < 10485760L
                )
                {
                    fallBackLocation = null;
                }

                bool isGoogleDoc = true;
                document.StreamLocation = GetDownloadLink(driveFile, ref isGoogleDoc);

                Log.Debug(r.fu(-988726884) + document.Id + r.fu(-988726834) + document.StreamLocation);

                // An empty link means the file had neither a download URL nor a matching export
                // link.
                if (string.IsNullOrEmpty(document.StreamLocation))
                {
                    throw new DocumentExporterException(string.Format(r.fu(-988726827), document.Title, document.MimeType));
                }
            }

            // The token is renewed when it was never issued or when the current UTC time has
            // reached its expiry. The renewed parameters, together with
            // tokenHelper.OAuth2TokenIssued, are then used for the Authorization header in
            // DownloadStream.
            if (string.IsNullOrEmpty(this.oauthParameters.AccessToken) || DateTime.UtcNow >= this.oauthParameters.TokenExpiry)
            {
                GoogleTokenHelper tokenHelper = new GoogleTokenHelper(this._configuration, Core.Enums.Direction.Export);
                OAuthUtil.GetServiceAccountAccessToken(this.oauthParameters, tokenHelper.OAuth2TokenIssued);
            }

            // DownloadStream sets document.FileSize from the stored stream, so the statistics call
            // below records the downloaded size.
            var stream = this.DownloadStream(document, startByte, endByte, interation, fallBackLocation);

            ItemResultsHelper.SaveMessageSizeStats(
                this._configuration,
                null,
                new List<IImportMessage>
                {
                    new ImportMessageBase
                    {
                        // The same fixed identifier is used as the message Guid and as the
                        // statistics key, so every file is reported under that identifier instead
                        // of its own document id.
                        Guid = r.fu(-988727030),
                        MessageSize = document.FileSize
                    }
                },
                r.fu(-988727030), false);

            return stream;
        }

        /// <summary>The get stream.</summary>
        /// <param name="document">The drive file.</param>
        /// <param name="startByte">The start byte.</param>
        /// <param name="endByte">The end byte.</param>
        /// <param name="interation">The interation.</param>
        /// <param name="fallBackLocation">The fall back location.</param>
        /// <returns>The <see cref="Stream"/>.</returns>
        private Stream DownloadStream(
            InternalDocument document,
            long startByte,
            long endByte,
            int interation,
            string fallBackLocation)
        {
            // Declared outside the try so that each catch block can dispose a stream that was
            // already created when a later step fails, such as reading its Length.
            Stream tempStream = null;
            try
            {
                // The request goes straight to the stored StreamLocation instead of through the
                // Drive client, so authorization, range and timeouts are all set by hand here.
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(document.StreamLocation));

                httpWebRequest.UserAgent = r.fu(-988727017) + VersionHelper.GetAppVersionString();
                httpWebRequest.KeepAlive = false;
                httpWebRequest.AllowAutoRedirect = true;
                // The Gmail timeout setting also applies to Drive downloads. It covers both
                // getting the response and each read or write on the stream.
                httpWebRequest.Timeout = this._configuration.GMailTimeout;
                httpWebRequest.ReadWriteTimeout = this._configuration.GMailTimeout;

                // A Range header is sent only when both bounds are nonzero. For example, startByte
                // 0 with endByte 499 sends no Range header and asks for the whole body, and so
                // does 0 with 0.
                if (startByte != 0 && endByte != 0)
                {
                    httpWebRequest.AddRange(startByte, endByte);
                }

                // The header value is built from the token type and the access token that
                // GetDocumentStream has just made current.
                httpWebRequest.Headers.Set(r.fu(-988726934), string.Format(r.fu(-988726914), this.oauthParameters.TokenType, this.oauthParameters.AccessToken));

                var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                // A file name already set on the document is kept. Otherwise it is taken from the
                // response header that is parsed with ContentDisposition, when that header is
                // present.
                if (string.IsNullOrEmpty(document.FileName))
                {
                    string headerContentDisposition = httpWebResponse.Headers[r.fu(-988726968)];
                    if (!string.IsNullOrEmpty(headerContentDisposition))
                    {
                        document.FileName = new ContentDisposition(headerContentDisposition).FileName;
                    }
                }

                // The network stream is read and closed inside this block. The stream returned to
                // the caller is the one written by WebRequestHelper.
                using (var responseStream = httpWebResponse.GetResponseStream())
                {
                    tempStream = this.webRequestHelper.GetEncryptedHashStream(document, responseStream, fallBackLocation);
                }

                // The stored stream's length replaces any earlier size on the document, and
                // GetDocumentStream reports that size right after this returns.
                document.FileSize = tempStream.Length;

                return tempStream;
            }
            catch (HashedStreamException)
            {
                // Hash failures are not retried: the stream is disposed and the exception goes
                // straight to the caller.
                if (tempStream != null)
                {
                    tempStream.Dispose();
                }

                throw;
            }
            catch (WebException webException)
            {
                if (tempStream != null)
                {
                    tempStream.Dispose();
                }

                // Web errors go through HandleWebException before the retry decision. It receives
                // the attempt number, the shared OAuth parameters and the target admin.
                Log.Debug(r.fu(-988725594) + document.Id + r.fu(-988725625) + webException.Message);

                HandleWebException(document.Id, interation, webException, this.oauthParameters, this.targetAdmin);

                // The counter starts at 0, and retries continue while it does not exceed
                // GMailRetryCount. With a count of 3, attempts 0 to 4 run (five in all), and the
                // failure at attempt 4 is rethrown.
                if (interation > this._configuration.GMailRetryCount)
                {
                    throw;
                }

                // The retry calls this method again with the same range and fallback location.
                // Because StreamLocation is already set, the same link is requested again.
                return this.DownloadStream(document, startByte, endByte, ++interation, fallBackLocation);
            }
            catch (DocumentExporterException)
            {
                // This handler comes before the general one, so exporter errors are disposed of
                // and rethrown without a retry.
                if (tempStream != null)
                {
                    tempStream.Dispose();
                }

                throw;
            }
            catch (Exception exception)
            {
                // Any other exception is counted the same way as a web error but does not go
                // through HandleWebException.
                if (tempStream != null)
                {
                    tempStream.Dispose();
                }

                Log.Debug(r.fu(-988725594) + document.Id + r.fu(-988725625) + exception.Message);

                if (interation > this._configuration.GMailRetryCount)
                {
                    throw;
                }

                return this.DownloadStream(document, startByte, endByte, ++interation, fallBackLocation);
            }
        }
    }
}
