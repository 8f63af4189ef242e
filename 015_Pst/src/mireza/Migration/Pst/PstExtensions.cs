/*
 * Converts an MSG message to a MIME message after normalizing it in place. The steps are:
 * Content-IDs are wrapped in angle brackets, paragraph groups and font references are stripped
 * from the RTF body, and a missing HTML body is filled from that stripped RTF. The caller's
 * message object is modified.
 */
using Independentsoft.Msg;
using Independentsoft.Pst;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace mireza.Migration.Pst
{
    /// <summary>
    /// Plain holder pairing a folder's name and source name with its PstFolderType.
    /// </summary>
    public class FolderInfo
    {
        public string Name { get; set; }
        public string SourceName { get; set; }
        public PstFolderType Type { get; set; }
    }

    public static class PstExtensions
    {
        /// <summary>
        /// Matches a "{\pard ... {\par}}" group; the lazy ".*?" ends each match at the first
        /// "{\par}}" that follows.
        /// </summary>
        private static readonly Regex ParaTag = new Regex("{\\\\pard(.*?){\\\\par}}", RegexOptions.Compiled);

        /// <summary>
        /// Matches a font reference such as "\f0" or "\f12"; "\fs24" is not matched because a digit
        /// must follow "\f".
        /// </summary>
        private static readonly Regex FTag = new Regex("\\\\f[0-9]{1,}", RegexOptions.Compiled);

        public static Independentsoft.Email.Mime.Message PstConvertToMime(this Independentsoft.Msg.Message ms)
        {
            if (ms.Attachments != null &&
                ms.Attachments.Count > 0)
            {
                foreach (Independentsoft.Msg.Attachment att in ms.Attachments)
                {
                    if (!string.IsNullOrEmpty(att.ContentId))
                    {
                        // Brackets are added independently, so "abc" becomes "<abc>" and "<abc"
                        // becomes "<abc>".
                        if (!att.ContentId.StartsWith("<"))
                        {
                            att.ContentId = "<" + att.ContentId;
                        }
                        if (!att.ContentId.EndsWith(">"))
                        {
                            att.ContentId += ">";
                        }
                    }
                }
            }

            if (ms.BodyRtf != null &&
                ms.BodyRtf.Length > 0)
            {
                // Parse the RTF from the MSG file.
                // Replace all paragraph and font tags in the RTF.
                string strRtf = Encoding.UTF8.GetString(ms.BodyRtf);
                strRtf = ParaTag.Replace(strRtf, string.Empty);
                strRtf = FTag.Replace(strRtf, string.Empty);
                // The RTF is decoded and re-encoded as UTF-8, so the stored bytes are replaced by
                // the stripped text.
                ms.BodyRtf = Encoding.UTF8.GetBytes(strRtf);
            }
            // This runs after stripping, so any generated HTML reflects the modified RTF, and an
            // existing HTML body is never overwritten.
            if (string.IsNullOrEmpty(ms.BodyHtmlText) &&
                ms.BodyRtf != null &&
                ms.BodyRtf.Length > 0)
            {
                ms.BodyHtmlText = mireza.Common.StringUtil.GetHtmlBodyFromRtf(ms.BodyRtf);
            }

            return ms.ConvertToMimeMessage();
        }
    }
}
