/*
 * Plain data types for Vault migration parameters and results: CSV message metadata, per-account
 * success and error counts, the hold settings read by the request manager, and XML-serializable
 * error containers and a summary count.
 */
using System;
using System.Xml.Serialization;

namespace mireza.Migration.Google.Vault
{
	public class MessageCSVMetaData
	{
		public string Rfc822MessageId { get; set; }
		public string Labels { get; set; }
	}

	public class MessageCSVResult
	{
		public string Email { get; set; }
		public string AccountStatus { get; set; }
		public int SuccessCount { get; set; }
		public int MessageErrorCount { get; set; }
		public int ChatErrorCount { get; set; }
	}

	public class HoldData
	{
		public HoldData()
		{
		}

		public string HoldId { get; set; }
		public string HoldName { get; set; }
		public string Corpus { get; set; }
		public string Term { get; set; }
		/// <summary>
		/// These dates are non-nullable, so an unset StartDate or EndDate holds DateTime.MinValue
		/// rather than null, and the request manager's UtcNow fallback never replaces it.
		/// </summary>
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
	}

	[XmlRoot( ElementName = "PartialAccountErrors" )]
	public class PartialAccountErrors : ErrorsBase
	{
		public PartialAccountErrors() : base() { }
	}

	[XmlRoot( "MessageErrors" )]
	public class MessageErrors : ErrorsBase
	{
		public MessageErrors() : base() { }
	}

	[XmlRoot( ElementName = "MessageErrorsSummary" )]
	public class MessageErrorsSummary
	{
		[XmlElement( ElementName = "MessageErrorsCount" )]
		public int MessageErrorsCount { get; set; }
	}
}
