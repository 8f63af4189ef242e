// Stand-in for Chilkat: IMAP mailbox names travel in modified UTF-7 (RFC 3501, 5.1.3); this turns
// them into text and back, as the Chilkat Imap object does for its callers.
using System.Text;

namespace Chilkat
{
    internal static class ModifiedUtf7
    {
        public static string Encode(string text)
        {
            var sb = new StringBuilder();
            var pending = new StringBuilder();
            foreach (var c in text)
            {
                if (c >= 0x20 && c <= 0x7e)
                {
                    Flush(sb, pending);
                    sb.Append(c == '&' ? "&-" : c.ToString());
                }
                else pending.Append(c);
            }
            Flush(sb, pending);
            return sb.ToString();
        }

        private static void Flush(StringBuilder sb, StringBuilder pending)
        {
            if (pending.Length == 0) return;
            var base64 = System.Convert.ToBase64String(Encoding.BigEndianUnicode.GetBytes(pending.ToString())).TrimEnd('=').Replace('/', ',');
            sb.Append('&').Append(base64).Append('-');
            pending.Clear();
        }

        public static string Decode(string text)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                var end = c == '&' ? text.IndexOf('-', i + 1) : -1;
                if (end < 0) { sb.Append(c); continue; }
                var chunk = text.Substring(i + 1, end - i - 1);
                if (chunk.Length == 0) sb.Append('&');
                else
                {
                    var b64 = chunk.Replace(',', '/');
                    b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
                    try { sb.Append(Encoding.BigEndianUnicode.GetString(System.Convert.FromBase64String(b64))); }
                    catch (System.FormatException) { sb.Append(text, i, end - i + 1); }
                }
                i = end;
            }
            return sb.ToString();
        }
    }
}
