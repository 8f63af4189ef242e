/*
 * Turns Outlook MSG messages into MIME messages and rehydrates archive stubs into MIME bytes.
 * ConvertToMime edits the MSG object in place before asking the library to convert it: it
 * normalises attachment content ids, strips two RTF patterns and derives an HTML body from RTF
 * when none exists. RehyrateA2AStub reads archive identifiers from a stub's extended MAPI
 * properties, downloads the archived item through StubRehyrator, and returns the result as MIME
 * bytes via ConvertToMime.
 */
using mireza.Common;
using Independentsoft.Email.Mime;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace mireza.Migration.Core
{
    public static class MsgUtil
    {
        /// <summary>
        /// The two patterns are applied in order, first then second, to the RTF body text.
        /// </summary>
        private static readonly Regex firstRtfPattern = new Regex(ResourceTextLookup.LookupString(-1681634633), RegexOptions.Compiled);
        private static readonly Regex secondRtfPattern = new Regex(ResourceTextLookup.LookupString(-1681634675), RegexOptions.Compiled);

        public static Message ConvertToMime(Independentsoft.Msg.Message ms)
        {

            if (ms.Attachments != null && ms.Attachments.Count > 0)
            {
                foreach (Independentsoft.Msg.Attachment item in ms.Attachments)
                {
                    // A non-empty content id gets a fixed prefix and suffix, each added only when
                    // missing. An already wrapped id is left as is, and running the step again
                    // adds nothing.
                    if (!string.IsNullOrEmpty(item.ContentId))
                    {
                        if (!item.ContentId.StartsWith(ResourceTextLookup.LookupString(-1681634713)))
                        {
                            item.ContentId = ResourceTextLookup.LookupString(-1681634713) + item.ContentId;
                        }

                        if (!item.ContentId.EndsWith(ResourceTextLookup.LookupString(-1681634705)))
                        {
                            item.ContentId += ResourceTextLookup.LookupString(-1681634705);
                        }
                    }
                }
            }

            if (ms.BodyRtf != null && ms.BodyRtf.Length != 0)
            {
                // The RTF bytes are turned into UTF-8 text so the patterns can run. The cleaned
                // text is encoded back and replaces the original body.
                string rtf = Encoding.UTF8.GetString(ms.BodyRtf);
                rtf = firstRtfPattern.Replace(rtf, string.Empty);
                rtf = secondRtfPattern.Replace(rtf, string.Empty);
                ms.BodyRtf = Encoding.UTF8.GetBytes(rtf);
            }

            // This runs after the cleanup, so a derived HTML body comes from the cleaned RTF. An
            // existing HTML body is kept.
            if (string.IsNullOrEmpty(ms.BodyHtmlText) && ms.BodyRtf != null && ms.BodyRtf.Length != 0)
            {
                ms.BodyHtmlText = StringUtil.GetHtmlBodyFromRtf(ms.BodyRtf);
            }

            return ms.ConvertToMimeMessage();
        }
    }

    public static class StubRehydrationShared
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(ResourceTextLookup.LookupString(-1681634697));

        public static byte[] RehyrateA2AStub(string userId, string url, string apiKey, int timeout, int retry, System.Collections.Generic.List<global::mireza.Common.ExtendedMapiProperty> mapiProperties, string messageClass, StubArchiveType archiveType)
        {
            string primaryId = null;
            string secondaryId = null;
            // Each archive type reads different MAPI properties. EV needs a saveset id and an
            // archive id under one GUID. EAS needs a saveset id under either of two GUIDs and a
            // message class with a given ending. S1 needs shortcut and MD5 values. Missing data
            // returns null with a debug log; only an unknown type throws.
            switch (archiveType)
            {
                case StubArchiveType.EV:
                    primaryId = ExtractAndConvert(mapiProperties, global::mireza.Common.ExtendedMapiPropertyDefinitions.EvSavesetId, new string[1] { ResourceTextLookup.LookupString(-1681634739) });
                    secondaryId = ExtractAndConvert(mapiProperties, global::mireza.Common.ExtendedMapiPropertyDefinitions.EvArchiveId, new string[1] { ResourceTextLookup.LookupString(-1681634739) });
                    if (string.IsNullOrEmpty(primaryId) || string.IsNullOrEmpty(secondaryId))
                    {
                        logger.Debug(ResourceTextLookup.LookupString(-1681634760));
                        return null;
                    }

                    break;
                // For EAS, secondaryId stays null and is passed to the download as null.
                case StubArchiveType.EAS:
                    primaryId = ExtractAndConvert(mapiProperties, global::mireza.Common.ExtendedMapiPropertyDefinitions.EasSavesetId, new string[2] { ResourceTextLookup.LookupString(-1681634789), ResourceTextLookup.LookupString(-1681634362) });
                    if (string.IsNullOrEmpty(primaryId) || messageClass == null || !messageClass.EndsWith(ResourceTextLookup.LookupString(-1681634342)))
                    {
                        logger.Debug(ResourceTextLookup.LookupString(-1681634395));
                        return null;
                    }

                    break;
                case StubArchiveType.S1:
                    primaryId = ExtractAndConvert(mapiProperties, global::mireza.Common.ExtendedMapiPropertyDefinitions.S1ExShortcut, new string[2] { ResourceTextLookup.LookupString(-1681634789), ResourceTextLookup.LookupString(-1681634362) });
                    secondaryId = ExtractAndConvert(mapiProperties, global::mireza.Common.ExtendedMapiPropertyDefinitions.S1ExMD5, new string[2] { ResourceTextLookup.LookupString(-1681634789), ResourceTextLookup.LookupString(-1681634362) });
                    if (string.IsNullOrEmpty(primaryId) || string.IsNullOrEmpty(secondaryId))
                    {
                        logger.Debug(ResourceTextLookup.LookupString(-1681634423));
                        return null;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(ResourceTextLookup.LookupString(-1681634452));
            }

            byte[] stubMimeBytes;
            try
            {
                logger.Debug(ResourceTextLookup.LookupString(-1681634441), primaryId, secondaryId);
                stubMimeBytes = StubRehyrator.GetStubMimeBytes(url, apiKey, timeout, retry, primaryId, secondaryId);
                logger.Debug(ResourceTextLookup.LookupString(-1681634552), primaryId, secondaryId);
            }
            catch (Exception ex)
            {
                logger.Error(ex, ResourceTextLookup.LookupString(-1681634139), primaryId, secondaryId, ex.Message);
                throw;
            }

            // The downloaded bytes are parsed as an MSG message and converted to MIME before their
            // bytes are returned.
            using (MemoryStream stream = new MemoryStream(stubMimeBytes))
            {
                return MsgUtil.ConvertToMime(new global::Independentsoft.Msg.Message(stream)).GetBytes();
            }
        }

        private static string ExtractAndConvert(System.Collections.Generic.IEnumerable<global::mireza.Common.ExtendedMapiProperty> mapiProperties, string name, string[] guids)
        {
            string result = null;
            // The property name must match exactly and case-sensitively, while the GUID match
            // ignores case. The first matching property wins; no match returns null.
            global::mireza.Common.ExtendedMapiProperty extendedMapiProperty = global::System.Linq.Enumerable.FirstOrDefault(mapiProperties, (global::mireza.Common.ExtendedMapiProperty v) => name.Equals(v.PropertyName.Name) && global::System.Linq.Enumerable.Contains(guids, v.PropertyName.Guid, global::System.StringComparer.OrdinalIgnoreCase));
            if (extendedMapiProperty != null)
            {
                result = extendedMapiProperty.Value.ToString();
            }

            return result;
        }
    }
}
