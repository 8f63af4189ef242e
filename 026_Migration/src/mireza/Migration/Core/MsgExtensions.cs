using mireza.Common;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace mireza.Migration.Core
{
	/// <summary>
	/// Extension methods for the Msg package.
	/// </summary>
	public static class MsgExtensions
	{
		#region Properties
		/// <summary>
		/// Regex to identify the ClassificationInfo in the message body.
		/// </summary>
		private static readonly Regex classificationInfoBodyRegex = new Regex(@"<<ClassificationInfo.*ClassificationInfo>>", RegexOptions.Compiled);

		/// <summary>
		/// Regex to identify the ClassificationInfo in the message RTF.
		/// </summary>
		private static readonly Regex classificationInfoRtfRegex = new Regex(@"{\*{\\ClassificationInfo.*ClassificationInfo}\|}", RegexOptions.Compiled);
		#endregion Properties

		#region StaticMethods
		/// <summary>
		/// Converts a Msg package Message to a Mime package message.
		/// </summary>
		/// <param name="ms">Message to be converted</param>
		/// <returns>The Mime formatted message.</returns>
		public static Independentsoft.Email.Mime.Message ConvertToMime(Independentsoft.Msg.Message ms)
		{
			// Content IDs are wrapped in angle brackets in place on the source message, so the
			// caller's attachments are changed too. An ID that is null or empty is left as is.
			if (ms.Attachments != null && ms.Attachments.Count > 0)
			{
				foreach (Independentsoft.Msg.Attachment attachment in ms.Attachments)
				{
					if (!string.IsNullOrEmpty(attachment.ContentId))
					{
						// Each side is checked on its own, so "abc>" becomes "<abc>" and an
						// already bracketed ID is unchanged.
						if (!attachment.ContentId.StartsWith("<")) attachment.ContentId = "<" + attachment.ContentId;
						if (!attachment.ContentId.EndsWith(">")) attachment.ContentId = attachment.ContentId + ">";
					}
				}
			}

			//Remove Classification Info from message body (if any)
			if (ms.BodyRtf != null && ms.BodyRtf.Length > 0)
			{
				// The RTF bytes are decoded as UTF-8 and written back as UTF-8, so any byte
				// sequence that is not valid UTF-8 is replaced after the round trip.
				string originalRtf = Encoding.UTF8.GetString(ms.BodyRtf);

				// Both patterns are greedy and do not cross line breaks, so one match spans from
				// the first marker to the last closing marker on the same line.
				originalRtf = classificationInfoBodyRegex.Replace(originalRtf, string.Empty);
				originalRtf = classificationInfoRtfRegex.Replace(originalRtf, string.Empty);

				ms.BodyRtf = Encoding.UTF8.GetBytes(originalRtf);
			}

			//Create In-Mem HTML from RTF (if available)
			if (string.IsNullOrEmpty(ms.BodyHtmlText) && ms.BodyRtf != null && ms.BodyRtf.Length > 0)
			{
				// The HTML body is built only when none exists, and it is built from the RTF after
				// the markers are removed.
				ms.BodyHtmlText = StringUtil.GetHtmlBodyFromRtf(ms.BodyRtf);
			}

			Independentsoft.Email.Mime.Message mime = ms.ConvertToMimeMessage();
			return mime;
		}
		#endregion StaticMethods
	}
}
