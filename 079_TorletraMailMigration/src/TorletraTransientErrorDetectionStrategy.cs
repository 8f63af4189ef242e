/*
 * Decides for the Enterprise Library transient-fault framework whether an exception is worth
 * retrying. IsTransient tests the exception, then its direct inner exception, against fixed cases.
 * Those cases are chosen WebException statuses, replies with status 500, 503, 504 or 408, two
 * socket errors, any TimeoutException and a bare IOException. A TorletraHttpRequestException also
 * counts when its status or an XML <code> error in its body matches a list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;

namespace Torletra.MailMigration
{
	public class TorletraTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
	{
        /// <summary>
        /// Storage error names that count as transient when found in a response body; matching
        /// ignores case.
        /// </summary>
        public static readonly ReadOnlyCollection<string> TransientStorageErrorCodeStrings = new List<string>
        {
            "InternalError",
            "ServerBusy",
            "OperationAborted",
            "RequestTimeout",
            "RequestTimeTooSkewed",
            "SlowDown",
        }.AsReadOnly();

        /// <summary>
        /// Takes the first &lt;code&gt;word&lt;/code&gt; element in a body, ignoring case; for
        /// example "&lt;Code&gt;SlowDown&lt;/Code&gt;" yields SlowDown.
        /// </summary>
        private static readonly Regex errorCodeRegex = new Regex("<code>(\\w+)</code>", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static readonly int[] httpStatusCodes =
		{
			(int)HttpStatusCode.InternalServerError,
			504,
			503,
			(int)HttpStatusCode.RequestTimeout
		};

		private static readonly WebExceptionStatus[] webExceptionStatus =
		{
			WebExceptionStatus.ConnectionClosed,
			WebExceptionStatus.Timeout,
			WebExceptionStatus.RequestCanceled,
			WebExceptionStatus.KeepAliveFailure,
			WebExceptionStatus.PipelineFailure,
			WebExceptionStatus.ReceiveFailure,
			WebExceptionStatus.ConnectFailure,
			WebExceptionStatus.SendFailure
		};

		private static readonly SocketError[] socketErrorCodes =
		{
			SocketError.ConnectionRefused,
			SocketError.TimedOut
		};

		public bool IsTransient(Exception ex)
		{
			// Only one level of nesting is checked: a SocketException with TimedOut directly
			// inside the exception counts, but one wrapped twice does not.
			return ex != null && (CheckIsTransient(ex) || (ex.InnerException != null && CheckIsTransient(ex.InnerException)));
		}

		protected virtual bool CheckIsTransient(Exception ex)
		{
			var webException = ex as WebException;
			if (webException != null)
			{
				if (Array.Exists(webExceptionStatus, element => element == webException.Status))
				{
					return true;
				}

				// ProtocolError means the server replied, so its HTTP status decides, using the
				// same list as TorletraHttpRequestException.
				if (webException.Status == WebExceptionStatus.ProtocolError)
				{
					var response = webException.Response as HttpWebResponse;
					if (response != null && Array.Exists(httpStatusCodes, element => element == (int)response.StatusCode))
					{
						return true;
					}
				}

				// Other WebExceptions stop here without reaching the later checks.
				return false;
			}

			var socketException = ex as SocketException;
			if (socketException != null && Array.Exists(socketErrorCodes, element => element == socketException.SocketErrorCode))
			{
				return true;
			}

            if (ex is TimeoutException)
            {
                return true;
            }

            // Exact type match only: subclasses such as FileNotFoundException, and IOExceptions
            // wrapping another error, are not transient here.
            if (ex.GetType() == typeof(IOException) && ex.InnerException == null)
            {
                return true;
            }

			var torletraHttpEx = ex as TorletraHttpRequestException;
			if (torletraHttpEx != null)
			{
				if (Array.Exists(httpStatusCodes, element => element == (int)torletraHttpEx.StatusCode))
				{
					return true;
				}

				// When the status alone does not match, the body is searched for a storage error
				// code.
				if (!String.IsNullOrEmpty(torletraHttpEx.ResponseContentString))
				{
					Match errorCode = errorCodeRegex.Match(torletraHttpEx.ResponseContentString);
					if (errorCode.Success)
					{
						String error_code = errorCode.Groups[1].Value;
						if (!String.IsNullOrEmpty(error_code) && Array.Exists(TorletraTransientErrorDetectionStrategy.TransientStorageErrorCodeStrings.ToArray(), element => String.Equals(element, error_code, StringComparison.OrdinalIgnoreCase)))
						{
							return true;
						}
					}
				}
			}

			return false;
		}
	}
}
