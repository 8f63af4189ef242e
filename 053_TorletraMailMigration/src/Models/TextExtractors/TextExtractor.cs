/*
 * Base for format-specific extractors: subclasses turn file bytes into text, and a shared helper
 * turns text into keyed search tokens laid out in lines.
 */
using System.Linq;
using System.Text;
using TorletraAcm.v2.Data;
using Torletra.EncryptedSearch;

namespace Torletra.MailMigration.Models.TextExtractors
{
	internal abstract class TextExtractor
	{
		internal abstract string ExtractText(byte[] fileBytes);
		protected string GenerateTokensFromText(string text, byte[] keyBytes)
		{
			var tokens = EncryptedSearchManager.Instance.GenerateSearchTokens(text, keyBytes);
			var i = 0;
			var sb = new StringBuilder();
			foreach (var token in tokens)
			{
				i++;
				sb.Append(token);
				// Tokens are separated by spaces, with CRLF after every 14th; e.g. 30 tokens give
				// two full lines and a third holding two tokens, each followed by a space.
				sb.Append(i % 14 == 0 ? "\r\n" : " ");
			}
			return sb.ToString();
		}
	}
}
