/*
 * Downloads Google Drive files as streams for migration: native Google files go through their
 * export links, uploaded files through their download URL, and form responses through a separate
 * form exporter. OpenSourceStream hands out a FileSourceStream whose getter runs GetStreams with a
 * new temp file name. GetStreams resolves the download URL, caches it on the document, fetches the
 * OAuth token when needed, and calls AttemptStreamsDownload, which calls itself recursively to
 * retry on failure. The OAuth parameters are built once in the constructor and shared by every
 * download, and each resulting stream's size is saved to the item statistics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mime;

using mireza.Common;
using mireza.Common.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Google;
using mireza.Migration.Google.Exceptions;
using mireza.Migration.Google.Export;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v2;
using Google.Apis.Util;

using File = Google.Apis.Drive.v2.Data.File;

internal sealed class DriveFileExporter : ServiceBase
{
	private static readonly NLog.Logger logger_ = NLog.LogManager.GetLogger(nameof(DriveFileExporter));
	private readonly string defaultUser_;
	private readonly global::Google.GData.Client.OAuth2Parameters parameters_;
	private readonly DriveService serviceDrive_;
	private readonly WebRequestHelper webRequestHelper;
	private readonly bool isHybridMaasAdmin;

	public DriveFileExporter(mireza.Migration.Core.Configuration configuration, DriveService serviceDrive, string defaultUser, string serviceAccount, bool isHybridMaasAdmin) : base(
		configuration)
	{
		this.serviceDrive_ = serviceDrive;
		this.defaultUser_ = defaultUser;
		this.parameters_ = BuildAuthParameters(this._configuration, serviceAccount, isHybridMaasAdmin, DriveService.Scope.Drive);
		this.webRequestHelper = new WebRequestHelper(configuration);
		this.isHybridMaasAdmin = isHybridMaasAdmin;
	}

	/// <summary>
	/// Picks the export link for native Google types and the plain download URL for all others. An
	/// empty result throws only when the file explicitly reports CanDownload as false; when that
	/// capability is absent or true, the empty string is returned and the caller decides.
	/// </summary>
	public static string GetDownloadUrl(File file)
	{
		string downloadLink;
		if (file.MimeType == DriveMimeTypes.GoogleDocument
		 || file.MimeType == DriveMimeTypes.GoogleSpreadSheet
		 || file.MimeType == DriveMimeTypes.GoogleSlide
		 || file.MimeType == DriveMimeTypes.GoogleDrawing
		 || file.MimeType == DriveMimeTypes.GoogleForm) // Handle native (Google) File Types
		{
			downloadLink = GetExportLink(file);
		}
		else // Handle files uploaded to Google Drive
		{
			downloadLink = (!string.IsNullOrEmpty(file.DownloadUrl)) ? file.DownloadUrl : string.Empty;
		}

		if (string.IsNullOrEmpty(downloadLink))
		{
			if (file.Capabilities.CanDownload.HasValue && !file.Capabilities.CanDownload.GetValueOrDefault())
			{
				logger_.Warn("File can't be downloaded", file.Id);
				throw new DownloadFileRestrictedException("File can't be downloaded for file with id: " + file.Id);
			}
		}

		return downloadLink;
	}

	private static string GetExportLink(File file)
	{
		string downloadLink = String.Empty;
		string link;
		// PrimaryRoleMap maps the native MIME type to the export format to look up; a missing
		// export link yields an empty string, not null.
		if ((file.ExportLinks != null) && file.ExportLinks.TryGetValue(DriveMigrationBase.PrimaryRoleMap[file.MimeType], out link))
		{
			downloadLink = link;
		}

		if (string.IsNullOrEmpty(downloadLink))
		{
			return string.Empty;
		}

		return downloadLink;
	}

	/// <summary>
	/// Each call names a new temp file under the application's temp folder by appending a GUID, so
	/// separate streams do not share a file. The getter starts every download at try 0 and passes
	/// the options through.
	/// </summary>
	public IDisposableSourceStream OpenSourceStream(DisposableStreamGetterOptions disposableStreamGetterOptions)
	{
		var filename =
			this._configuration.StorageContext.GetTempFolder(this._configuration.ApplicationName)
			+ Guid.NewGuid().ToString();

		return new FileSourceStream(
			filename,
			(internalDocument, offsetStart, offsetEnd) => GetStreams(
				internalDocument,
				offsetStart,
				offsetEnd,
				filename,
				disposableStreamGetterOptions,
				0
				));
	}

	private Stream GetStreams(
		InternalDocument document,
		long offsetStart,
		long offsetEnd,
		string filename,
		DisposableStreamGetterOptions disposableStreamGetter,
		int tryAttempt)
	{
		Stream result;
		// Form responses skip the Drive metadata lookup and the token check and go straight to the
		// form exporter.
		if (document.MimeType == DriveMimeTypes.GoogleFormResponses)
		{
			result = GetFormResponsesStream(document, tryAttempt);
		}
		else
		{
			// The download URL is looked up only once per document and cached in StreamLocation,
			// so later calls, range requests included, reuse it.
			if (string.IsNullOrEmpty(document.StreamLocation))
			{
				string documentId = InternalDocument.GetOriginalLocation(this._configuration, document);
				logger_.Debug("Determining Stream location for document", document.Id);

				FilesResource.GetRequest request = this.serviceDrive_.Files.Get(documentId);
				request.SupportsAllDrives = document.IsTeamDriveItem;
				request.Fields = "id,mimeType,quotaBytesUsed,downloadUrl,exportLinks,capabilities";

				// A 404 yields null instead of an exception, and the null is reported just below
				// as a DocumentExporterException.
				File file = GoogleExtensions.ExecuteWithRetry(
					request,
					this._configuration,
					new List<HttpStatusCode>() { HttpStatusCode.NotFound },
					ReturnBehaviour.Null,
					retryReason: documentId);

				if (file == null)
				{
					throw new DocumentExporterException($"Could not retrieve stream location for document {document.Id}, fetched File object is empty");
				}

				// Files using between 1 byte and 10 MiB (10,485,760 bytes) of quota get a null
				// file name instead of the temp path. For example, a 2 MiB file passes null, while
				// a file reporting 0 bytes keeps the temp path.
				if ((file.QuotaBytesUsed > 0) && (file.QuotaBytesUsed < (10 * 1024 * 1024)))
				{
					filename = null;
				}

				document.StreamLocation = GetDownloadUrl(file);
				logger_.Debug("Stream location determined for %s: %s", document.Id, document.StreamLocation);

				if (string.IsNullOrEmpty(document.StreamLocation))
				{
					throw new DocumentExporterException(
						string.Format(
							"Stream Location for document {0} with mime type {1} could not be determined",
							document.Title,
							document.MimeType));
				}
			}

			// The token is fetched when it is missing or expired; a hybrid admin uses the
			// import-direction token helper.
			if (string.IsNullOrEmpty(this.parameters_.AccessToken) || DateTime.UtcNow >= this.parameters_.TokenExpiry)
			{
				var tokenHelper = new GoogleTokenHelper(
					this._configuration,
					this.isHybridMaasAdmin ? Direction.Import : Direction.Export);

				global::Google.GData.Client.OAuthUtil.GetServiceAccountAccessToken(
					this.parameters_,
					tokenHelper.OAuth2TokenIssued);
			}

			result = AttemptStreamsDownload(
				document,
				offsetStart,
				offsetEnd,
				tryAttempt,
				filename,
				disposableStreamGetter?.IgnoreHashNotMatchError ?? false);
		}

		// Size statistics are saved for both branches from FileSize, which each download path sets
		// from the length of its resulting stream.
		ItemResultsHelper.SaveMessageSizeStats(
			this._configuration,
			null,
			new[]
			{
				new ImportMessageBase
				{
					Guid = document.Id,
					MessageSize = document.FileSize,
				},
			},
			document.Id,
			false);

		return result;
	}

	/// <summary>
	/// Performs one authorised HTTP GET of StreamLocation and, on failure, calls itself with
	/// tryAttempt increased by one. Hash errors and document errors are never retried. With
	/// GMailRetryCount at 3, attempts 0 to 4 run and the one at 4 rethrows, five tries in all.
	/// </summary>
	private Stream AttemptStreamsDownload(
		InternalDocument document,
		long offsetStart,
		long offsetEnd,
		int tryAttempt,
		string filename,
		bool ignoreHashNotMatchError)
	{
		Stream documentStream = null;

		try
		{
			var request = (HttpWebRequest)WebRequest.Create(new Uri(document.StreamLocation));
			request.UserAgent = VersionHelper.GetUserAgent();
			request.KeepAlive = false;
			request.AllowAutoRedirect = true;
			request.Timeout = this._configuration.GMailTimeout;
			request.ReadWriteTimeout = this._configuration.GMailTimeout;

			// A range is sent only when both offsets are nonzero, so (0, 0) and (0, 999) both
			// download the whole file.
			if ((offsetStart != 0) && (offsetEnd != 0))
			{
				request.AddRange(offsetStart, offsetEnd);
			}

			request.Headers.Set(
				"Authorization",
				String.Format("{0} {1}", this.parameters_.TokenType, this.parameters_.AccessToken));

			var response = (HttpWebResponse)request.GetResponse();

			// The Content-Disposition file name from the server is used only when the document has
			// no file name yet.
			if (string.IsNullOrEmpty(document.FileName))
			{
				string contentDispositionHeader = response.Headers["Content-Disposition"];
				if (!string.IsNullOrEmpty(contentDispositionHeader))
				{
					document.FileName = new ContentDisposition(contentDispositionHeader).FileName;
				}
			}

			// The response stream is read through the web request helper, and the stream it
			// returns goes back to the caller; its length becomes the document's FileSize.
			using (Stream stream = response.GetResponseStream())
			{
				documentStream = this.webRequestHelper.GetEncryptedHashStream(
					document,
					stream,
					filename,
					ignoreHashNotMatchError);
			}

			document.FileSize = documentStream.Length;

			return documentStream;
		}
		catch (HashedStreamException)
		{
			// Rethrow this exception, don't let the retrying logic handle the exception
			documentStream?.Dispose();
			throw;
		}
		catch (WebException ex)
		{
			documentStream?.Dispose();

			logger_.Debug(
				"Error occurred while fetching download URL {0} with content {1}: {2} ==> tryAttempt{3}",
				document.Id, ex.Response?.ResponseUri?.AbsoluteUri ?? string.Empty, ex.Message, tryAttempt);

			BatchResult errorHandling = HandleWebException(
				document.Id,
				tryAttempt,
				ex,
				this.parameters_,
				this.defaultUser_,
				this.isHybridMaasAdmin);

			// A 403 whose detail contains HostError is handled apart from other errors. On the
			// first attempt, and only in deprovisioning archive mode or when suspicious files are
			// migrated, acknowledgeAbuse=true is added to the URL and the download is retried.
			// Every other case is thrown as non-retryable. The changed URL stays on the document
			// for later calls.
			if ((errorHandling.Code == 403) && (!string.IsNullOrEmpty(errorHandling.ExtraDetail))
			 && errorHandling.ExtraDetail.Contains("HostError"))
			{
				if ((tryAttempt == 0) && (this._configuration.IsDeprovisioningArchive || this._configuration.GoogleExportDriveMigrateSuspiciousFiles))
				{
					logger_.Debug("File {0} has a quarantined bad hosting state - trying to export without verifycontent", document.Id);
					document.StreamLocation = document.StreamLocation + "&acknowledgeAbuse=true";
				}
				else
				{
					throw new NonRetryableException(ex);
				}
			}
			else if (tryAttempt > this._configuration.GMailRetryCount)
			{
				if (MigrationModeResolver.IsMaasMigrationMode)
				{
					throw new NonRetryableException(ex);
				}

				throw;
			}

			// :: Retry handling
			return AttemptStreamsDownload(document, offsetStart, offsetEnd, ++tryAttempt, filename, ignoreHashNotMatchError);
		}
		catch (DocumentExporterException)
		{
			// Rethrow this exception, don't let the retrying logic handle the exception
			documentStream?.Dispose();
			throw;
		}
		catch (Exception ex)
		{
			documentStream?.Dispose();

			logger_.Debug(
				"Error occurred while fetching download URL {0}: {1} ==> tryAttempt: {2}",
				document.Id, ex.Message, tryAttempt);

			if (tryAttempt > this._configuration.GMailRetryCount)
			{
				throw;
			}

			// :: Retry handling
			return AttemptStreamsDownload(document, offsetStart, offsetEnd, ++tryAttempt, filename, ignoreHashNotMatchError);
		}
	}

	/// <summary>
	/// Google-to-Google migrations export the form's responses, and all others export the form
	/// itself; failures retry recursively under the same GMailRetryCount limit.
	/// </summary>
	private Stream GetFormResponsesStream(InternalDocument document, int tryAttempt)
	{
		Stream responsesStream = null;
		try
		{
			var documentId = InternalDocument.GetOriginalLocation(this._configuration, document);

			if (PlatformHelper.IsGoogleExport(this._configuration.MigrationPlatform)
			 && PlatformHelper.IsGoogleImport(this._configuration.MigrationPlatformImport))
			{
				// Google to google migration
				responsesStream = GoogleFormExporter.ExportFormResponses(this._configuration, document, this.parameters_.User, documentId);
			}
			else
			{
				// Default = migration to Office 365
				responsesStream = GoogleFormExporter.ExportForm(this._configuration, document, this.parameters_.User, documentId);
			}

			document.FileSize = responsesStream.Length;
			return responsesStream;
		}
		catch (Exception ex)
		{
			responsesStream?.Dispose();

			logger_.Debug(
				"Error occurred while fetching download URL {0}: {1} ==> tryAttempt: {2}",
				document.Id, ex.Message);

			if (tryAttempt > this._configuration.GMailRetryCount)
			{
				throw;
			}

			return GetFormResponsesStream(document, ++tryAttempt);
		}
	}
}
