using System.Collections.Generic;
using System.Text;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Raw IMAP commands and replies the Gmail IMAP exporter sends through the IMAP client, with
    /// their tags (the reply's second word is checked against RESPONSE_TAG_STATUS_OK).
    /// </summary>
    internal static class ImapConstants
    {
        public const string RESPONSE_TAG_STATUS_OK = "OK";

        /// <summary>Unlock text handed to the IMAP client (the same placeholder ImapBaseExporter passes; no key).</summary>
        public const string CHILKAT_LICENSE = "CHILKAT_UNLOCK_CODE";

        /// <summary>XOAUTH2 login; the base64 payload is appended.</summary>
        public const string COMMAND_TAG_AUTHENTICATE_XOAUTH2 = "2 AUTHENTICATE XOAUTH2 ";

        /// <summary>Fetch by UID ({0}); the data items and the closing ')' are appended.</summary>
        public const string COMMAND_TAG = "3 UID FETCH {0} (";

        /// <summary>Gmail labels of one message by UID ({0}).</summary>
        public const string COMMAND_TAG_GET_MESSAGE_LABELS_BY_UID = COMMAND_TAG + ImapFetchDataItems.X_LABELS + ")";

        /// <summary>XOAUTH2 resource URL: {0} = scheme, {1} = user, {2} = domain.</summary>
        public const string URL_SETTLE_XOAUTH2 = "{0}://mail.{2}/mail/b/{1}/imap/";
    }

    /// <summary>FETCH data items (RFC 3501 and the Gmail IMAP extensions).</summary>
    internal static class ImapFetchDataItems
    {
        public const string X_LABELS = "X-GM-LABELS";
        public const string X_GMAIL_ID = "X-GM-MSGID";
        public const string Flags = "FLAGS";
    }

    /// <summary>Host names of the Gmail services.</summary>
    internal static class CstHost
    {
        public const string IMAP_GMAIL = "imap.gmail.com";
    }

    internal static class ImapLabelParser
    {
        /// <summary>
        /// Reads the list after X-GM-LABELS in a FETCH reply: atoms and quoted strings (with \"
        /// and \\ unescaped). A reply without the item gives an empty list.
        /// </summary>
        public static List<string> ParseLabels(this string response)
        {
            var labels = new List<string>();
            int start = response.IndexOf(ImapFetchDataItems.X_LABELS + " (", System.StringComparison.OrdinalIgnoreCase);
            if (start < 0)
            {
                return labels;
            }

            int i = start + ImapFetchDataItems.X_LABELS.Length + 2;
            var current = new StringBuilder();
            bool quoted = false;
            for (; i < response.Length; i++)
            {
                char c = response[i];
                if (quoted)
                {
                    if (c == '\\' && i + 1 < response.Length)
                    {
                        current.Append(response[++i]);
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                        labels.Add(current.ToString());
                        current.Clear();
                    }
                    else
                    {
                        current.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ' ' || c == ')')
                {
                    if (current.Length > 0)
                    {
                        labels.Add(current.ToString());
                        current.Clear();
                    }
                    if (c == ')')
                    {
                        break;
                    }
                }
                else
                {
                    current.Append(c);
                }
            }
            return labels;
        }
    }
}
