namespace Torletra.MailMigration
{
    using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;
    using Exceptions;

    /// <summary>
    /// Enterprise Lib's transient error detection strategy for Http calls.
    /// </summary>
    public class TorletraTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        /// <summary>
        /// Storage error codes that are worth retrying. They are matched case-insensitively against
        /// the &lt;code&gt; element of an XML error body.
        /// </summary>
        public static readonly ReadOnlyCollection<string> TransientStorageErrorCodeStrings =
            new List<string> { @"InternalError", @"ServerBusy", @"OperationAborted", @"RequestTimeout",
                @"RequestTimeTooSkewed", @"SlowDown" }.AsReadOnly();

        private static readonly Regex errorCodeRegex =
            new Regex("<code>(\\w+)</code>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// The HTTP statuses treated as transient: 500, 504, 503 and 408.
        /// </summary>
        private static readonly int[] httpStatusCodes = { 500, 504, 503, 408 };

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

        /// <summary>
        /// Determines whether the specified exception represents a transient failure that can be compensated by a retry.
        /// </summary>
        /// <param name="ex">The exception object to be checked.</param>
        /// <returns>True if the specified exception is considered as transient, otherwise false.</returns>
        public bool IsTransient(Exception ex)
        {
            // Only the outer exception and its direct inner exception are checked, not the whole
            // chain.
            return ex != null && (CheckIsTransient(ex)
                                  || (ex.InnerException != null &&
                                    CheckIsTransient(ex.InnerException)));
        }

        /// <summary>
        /// Determines whether the specified exception represents a transient failure that can be compensated by a retry.
        /// </summary>
        /// <param name="ex">The exception object to be checked.</param>
        /// <returns>True if the specified exception is considered as transient, otherwise false.</returns>
        protected virtual bool CheckIsTransient(Exception ex)
        {
            var we = ex as WebException;
            if (we != null)
            {
                if (webExceptionStatus.Contains(we.Status))
                {
                    return true;
                }

                if (we.Status == WebExceptionStatus.ProtocolError)
                {
                    var httpResponse = we.Response as HttpWebResponse;
                    if (httpResponse != null && httpStatusCodes.Contains((int)httpResponse.StatusCode))
                    {
                        return true;
                    }
                }

                // A WebException that does not match returns false without reaching the checks
                // below.
                return false;
            }

            var socketException = ex as SocketException;
            if (socketException != null && socketErrorCodes.Contains(socketException.SocketErrorCode))
            {
                return true;
            }

            if (ex is TimeoutException)
            {
                return true;
            }

            // Matches plain IOException only, with no subclasses and no inner cause, so
            // file-not-found and wrapped socket faults are not retried.
            if (ex.GetType() == typeof(System.IO.IOException) && ex.InnerException == null)
            {
                return true;
            }

            var torletraHttpRequestException = ex as TorletraHttpRequestException;
            if (torletraHttpRequestException != null)
            {
                // The status code is checked first; the body is inspected only when the status
                // alone is not transient.
                if (httpStatusCodes.Contains((int)torletraHttpRequestException.StatusCode))
                {
                    return true;
                }

                // If the ResponseContentString isn't null or empty then this came from storage in which case we should look
                // inside the ResponseContentString for a status code and a transient error code.
                if (!string.IsNullOrEmpty(torletraHttpRequestException.ResponseContentString))
                {
                    Match match = errorCodeRegex.Match(torletraHttpRequestException.ResponseContentString);
                    if (match.Success)
                    {
                        var errorCode = match.Groups[1].Value;

                        if (!string.IsNullOrEmpty(errorCode)
                            && TransientStorageErrorCodeStrings.Contains(errorCode, StringComparer.OrdinalIgnoreCase))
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
