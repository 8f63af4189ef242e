// Stand-in for Independentsoft.Exchange (EWS client): a message's MIME form when the item was
// stored without its MIME content.
using System;
using System.Linq;
using System.Text;

namespace Independentsoft.Exchange
{
    internal static class Mime
    {
        public static byte[] Build(Message m)
        {
            var sb = new StringBuilder();
            string Addr(Mailbox b) => b == null ? "" : string.IsNullOrEmpty(b.Name) ? b.EmailAddress : "\"" + b.Name + "\" <" + b.EmailAddress + ">";
            if (m.From != null) sb.Append("From: ").Append(Addr(m.From)).Append("\r\n");
            if (m.ToRecipients.Count > 0) sb.Append("To: ").Append(string.Join(", ", m.ToRecipients.Select(Addr))).Append("\r\n");
            if (m.CcRecipients.Count > 0) sb.Append("Cc: ").Append(string.Join(", ", m.CcRecipients.Select(Addr))).Append("\r\n");
            sb.Append("Subject: ").Append(m.Subject ?? "").Append("\r\n");
            var date = m.SentTime != default(DateTime) ? m.SentTime : m.CreatedTime;
            sb.Append("Date: ").Append(date.ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss +0000", System.Globalization.CultureInfo.InvariantCulture)).Append("\r\n");
            if (!string.IsNullOrEmpty(m.InternetMessageId)) sb.Append("Message-ID: ").Append(m.InternetMessageId).Append("\r\n");
            sb.Append("MIME-Version: 1.0\r\n");
            sb.Append("Content-Type: ").Append(m.Body?.Type == BodyType.Html ? "text/html" : "text/plain").Append("; charset=utf-8\r\n");
            sb.Append("Content-Transfer-Encoding: base64\r\n\r\n");
            sb.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(m.Body?.Text ?? ""), Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        /// <summary>The addresses of the named header fields (To, Cc...) of a MIME message, as a
        /// server reads the recipients of a message sent as MIME content only.</summary>
        public static string[] Addresses(byte[] mime, params string[] fields)
        {
            var text = Encoding.UTF8.GetString(mime ?? new byte[0]);
            var head = System.Text.RegularExpressions.Regex.Split(text, "\r?\n\r?\n")[0];
            var header = System.Text.RegularExpressions.Regex.Replace(head, "\r?\n[ \t]+", " ");
            return header.Split('\n').Select(l => l.TrimEnd('\r'))
                .Where(l => fields.Any(f => l.StartsWith(f + ":", StringComparison.OrdinalIgnoreCase)))
                .SelectMany(l => System.Text.RegularExpressions.Regex.Matches(l.Substring(l.IndexOf(':') + 1), "[^\\s<>,;\"]+@[^\\s<>,;\"]+").Cast<System.Text.RegularExpressions.Match>())
                .Select(m => m.Value).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }
    }
}
