/*
 * HttpRequestException that also carries the HTTP status, reason phrase, response body and retry
 * count. The client and the transient-error strategy read StatusCode and ResponseContentString.
 */
using System;
using System.Net;
using System.Net.Http;

namespace Torletra.MailMigration
{
	public class TorletraHttpRequestException : HttpRequestException
	{
		public TorletraHttpRequestException()
		{}

		public TorletraHttpRequestException(string message)
			: base(message)
		{}

		public TorletraHttpRequestException(string message, Exception inner)
			: base(message, inner)
		{}

		public HttpStatusCode StatusCode { get; set; } 

		public int CurrentRetryCount { get; set; }

		public string ResponseContentString { get; set; }

		public string ReasonPhrase { get; set; }
	}
}
