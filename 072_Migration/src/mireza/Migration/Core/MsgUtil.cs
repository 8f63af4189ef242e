/*
 * Prepares a parsed MSG message for MIME conversion. It wraps attachment Content-IDs in angle
 * brackets, strips RTF groups and hex escapes from the RTF body, and fills an empty HTML body from
 * that RTF. The message is changed in place before its own conversion produces the result.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Independentsoft.Msg;

namespace mireza.Migration.Core
{
    public static class MsgUtil
    {
        /// <summary>
        /// Without Singleline the dot stops at a newline, so each match runs from an opening brace
        /// and backslash to the end of that line, and that whole span is deleted.
        /// </summary>
        private static readonly Regex RtfRegularExpression = new Regex(@"\{\\.+", RegexOptions.Compiled);
        /// <summary>
        /// Matches an escape like \'e9: a backslash, a quote and exactly two hex digits.
        /// </summary>
        private static readonly Regex RtfEncodingRegularExpression = new Regex(@"\\'[0-9a-fA-F][0-9a-fA-F]", RegexOptions.Compiled);

        public static Independentsoft.Email.Mime.Message ConvertToMime(Message ms)
        {
            // Content-ID can only be enclosed by angle brackets
            // refer https://bugzilla.roundcube.net/show_bug.cgi?id=1487128
            // refer https://tools.ietf.org/html/rfc2392
            if (ms.Attachments != null && ms.Attachments.Count > 0)
            {
                foreach (var a in ms.Attachments)
                {
                    if (!string.IsNullOrEmpty(a.ContentId))
                    {
                        // Each side is checked separately, so "abc" and "<abc" both become
                        // "<abc>", while empty IDs are left alone.
                        if (!a.ContentId.StartsWith("<"))
                            a.ContentId = "<" + a.ContentId;

                        if (!a.ContentId.EndsWith(">"))
                            a.ContentId += ">";
                    }
                }
            }

            // remove RTF encoding in message else the M365 API will store as hex characters (some M365 Group Connectors use Rtf)
            if (ms.BodyRtf != null && ms.BodyRtf.Length > 0)
            {
                var rtf = Encoding.UTF8.GetString(ms.BodyRtf);
                rtf = RtfRegularExpression.Replace(rtf, string.Empty);
                rtf = RtfEncodingRegularExpression.Replace(rtf, string.Empty);
                // Because the cleaned bytes are stored back, the HTML fallback below is built from
                // the stripped RTF rather than the original.
                ms.BodyRtf = Encoding.UTF8.GetBytes(rtf);
            }

            // convert rtf to html body if empty
            if (string.IsNullOrEmpty(ms.BodyHtmlText) && ms.BodyRtf != null && ms.BodyRtf.Length > 0)
                ms.BodyHtmlText = mireza.Common.StringUtil.GetHtmlBodyFromRtf(ms.BodyRtf);

            return ms.ConvertToMimeMessage();
        }
    }
}
