/*
 * Decodes IMAP modified UTF-7 mailbox names: each &…- run becomes standard UTF-7 (a '+' prefix and
 * ',' turned back into '/') and is decoded with Encoding.UTF7, while &- stands for a literal '&'.
 */
using System.Text;

namespace mireza.Common
{
    public class IMAPUTF7Decoder
    {
		public static string Decode(string text)
		{
			int prev = 0;
			int start = text.IndexOf('&');
			if (start < 0)
			{
				//nothing to decode
				return text;
			}
			StringBuilder sb = new StringBuilder();
			while (start >= 0)
			{
				sb.Append(text, prev, start - prev);
				int end = text.IndexOf('-', ++start);
				// For a&-b, start becomes 2 and end is 2, so a single '&' is written and the
				// result is a&b.
				if (end == start)
				{
					sb.Append('&');
				}
				else if (end > 0)
				{
					string decoded = "+" + text.Substring(start, end - start + 1);
                    decoded = decoded.Replace(',', '/');
                    byte[] ba = System.Text.Encoding.UTF8.GetBytes(decoded);
					sb.Append(System.Text.Encoding.UTF7.GetString(ba));
				}
				else
				{
					throw new System.Exception("Unexpected IMAP-UTF7 encoding");
				}
				start = text.IndexOf('&', ++end);
				prev = end;
			}
			sb.Append(text, prev, text.Length - prev);
			return sb.ToString();
		}
	}
}
