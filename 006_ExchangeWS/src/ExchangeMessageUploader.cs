/*
 * Uploads one MIME message to Exchange Web Services with a hand-built HTTP request and returns the
 * created item's ItemId. UploadMessageWithRetry streams an envelope whose middle is the MIME
 * content written as base64, then parses the reply. On failure it decides by HTTP status whether
 * to stop, wait or retry at once. CreateRequest sets timeouts, credentials, cookies and chunking
 * from the configuration. HandleServerError reads the error code from a 500 body to choose between
 * waiting and throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using NLog;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using mireza.Migration.ExchangeWS.Utils;
using Independentsoft.Exchange;
using MailMessage = mireza.Migration.ExchangeWS.MailMessage;

internal sealed class ExchangeMessageUploader
{
	private const HttpStatusCode InsufficientStorage = (HttpStatusCode)507;
	private const HttpStatusCode TooManyRequests = (HttpStatusCode)429;

	private static readonly Logger logger = LogManager.GetLogger(StringTable.xp(1968687998));

	private Configuration configuration;

	public ExchangeMessageUploader(Configuration configuration)
	{
		this.configuration = configuration;
	}

	/// <summary>
	/// attempt is the zero-based attempt to start from. With ExchangeWsRetryCount 3 and attempt 0,
	/// tries run at attempts 0, 1 and 2, and a failure at 2 is rethrown. If attempt starts at or
	/// above the count, one try is made, and a failure that is not thrown ends the loop with null.
	/// </summary>
	public ItemId UploadMessageWithRetry(string url, Service service, MailMessage message, int attempt)
	{
		do
		{
			try
			{
				logger.Debug(string.Format(StringTable.xp(1968687954), message.Guid, attempt));
				HttpWebRequest request = CreateRequest(url, service, message);
				using (Stream requestStream = request.GetRequestStream())
				{
					// The body is written in three parts in the service's request encoding, so the
					// start and end fragments together must form the envelope around the base64
					// MIME text.
					byte[] buffer = service.RequestEncoding.GetBytes(message.GetStartMessageFragment());
					requestStream.Write(buffer, 0, buffer.Length);
					StreamExtensions.WriteBufferAsBase64(requestStream, message.MimeMessage, service.RequestEncoding);
					buffer = service.RequestEncoding.GetBytes(message.GetEndMessageFragment());
					requestStream.Write(buffer, 0, buffer.Length);
				}
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					string responseText = WebRequestHelper.GetResponseString(response);
					return ExchangeResponseUtil.GetItemIdFromResponse(ExchangeResponseUtil.ParseAndValidate(responseText));
				}
			}
			catch (WebException ex)
			{
				if (attempt == configuration.ExchangeWsRetryCount - 1)
				{
					throw;
				}
				// The error response is disposed at the end of this block, after HandleServerError
				// has read its body. WebExceptions without a response, and statuses not tested
				// here, go to the next attempt without waiting.
				using (HttpWebResponse errorResponse = (HttpWebResponse)ex.Response)
				if (errorResponse != null)
				{
					logger.Warn(string.Format(StringTable.xp(1968687783), errorResponse.StatusCode, ex.Message));
					// 507 (Insufficient Storage) ends the retries at once, on any attempt.
					if (errorResponse.StatusCode == InsufficientStorage)
					{
						throw;
					}
					if (errorResponse.StatusCode == TooManyRequests || errorResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
					{
						ExchangeService.Sleep(attempt, errorResponse.StatusCode.ToString(), ex.Message, configuration.ExchangeWsMaxWaitTime, ExchangeService.GetRetryAfter(errorResponse));
					}
					if (errorResponse.StatusCode == HttpStatusCode.InternalServerError)
					{
						// Exceptions raised by HandleServerError, such as AutodiscoverException or
						// an XML parse error, leave this method, because the sibling catch clause
						// below does not catch exceptions thrown inside this one.
						HandleServerError(attempt, ex, errorResponse);
					}
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex, StringTable.xp(1968687840) + ex.Message);
				if (attempt == configuration.ExchangeWsRetryCount - 1)
				{
					throw;
				}
			}
		}
		while (attempt++ < configuration.ExchangeWsRetryCount);
		return null;
	}

	private HttpWebRequest CreateRequest(string url, Service service, MailMessage message)
	{
		HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
		request.UserAgent = StringTable.xp(1968687672) + VersionHelper.GetAppVersionString();
		request.Method = StringTable.xp(1968687637);
		request.AllowAutoRedirect = true;
		request.Timeout = configuration.ExchangeWsTimeout;
		request.ReadWriteTimeout = configuration.ExchangeWsTimeout;
		request.CookieContainer = service.CookieContainer;
		request.Credentials = service.Credentials;
		request.PreAuthenticate = true;
		request.ContentType = StringTable.xp(1968687640);

		// Chunked sending is used when configured and always for the Office365 import platform. It
		// turns off keep-alive and write buffering, so the body streams out without first being
		// held in memory.
		bool chunked = configuration.ExchangeUseChunkedWebRequests || configuration.MigrationPlatformImport == MigrationPlatformImport.Office365;
		request.KeepAlive = !chunked;
		request.SendChunked = chunked;
		request.AllowWriteStreamBuffering = !chunked;

		if (configuration.ExchangeWsAnchorMailbox)
		{
			request.Headers.Add(StringTable.xp(1968687742), message.SmtpAddress);
		}
		return request;
	}

	private void HandleServerError(int attempt, WebException exception, HttpWebResponse response)
	{
		// A missing response-code element returns, and the caller retries. Four codes wait and
		// return, and three throw AutodiscoverException with the message text. One code prefers a
		// message from a detail element, and any other code returns to retry.
		XDocument document = XDocument.Parse(WebRequestHelper.GetResponseString(response));
		XElement responseCode = document.Descendants(XName.Get(StringTable.xp(1968687700), StringTable.xp(1968687687))).FirstOrDefault();
		XElement messageText = document.Descendants(XName.Get(StringTable.xp(1968686464), StringTable.xp(1968687687))).FirstOrDefault();
		if (responseCode == null)
		{
			return;
		}

		logger.Warn(StringTable.xp(1968686582) + responseCode.Value + StringTable.xp(1968686554) + messageText?.Value);
		string code = responseCode.Value;

		if (code == StringTable.xp(1968691638) || code == StringTable.xp(1968691628) || code == StringTable.xp(1968691589) || code == StringTable.xp(1968691680))
		{
			ExchangeService.Sleep(attempt, response.StatusCode.ToString(), exception.Message, configuration.ExchangeWsMaxWaitTime, -1L);
			return;
		}

		if (code == StringTable.xp(1968691477) || code == StringTable.xp(1968691471) || code == StringTable.xp(1968691554))
		{
			throw new AutodiscoverException(messageText?.Value);
		}

		if (code == StringTable.xp(1968686388))
		{
			XElement detail = document.Descendants(XName.Get(StringTable.xp(1968686376), StringTable.xp(1968686361))).FirstOrDefault();
			if (detail != null)
			{
				XElement detailMessage = detail.Descendants(XName.Get(StringTable.xp(1968686425), StringTable.xp(1968686361))).FirstOrDefault();
				if (detailMessage != null)
				{
					throw new AutodiscoverException(detailMessage.Value);
				}
			}
			throw new AutodiscoverException(messageText?.Value);
		}
	}
}
