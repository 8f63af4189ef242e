/*
 * Prepares strings for HTML output, with two marker strings standing in for quote characters.
 * Normalize turns double quotes into single quotes and then HTML-encodes. NormalizeInternalData
 * restores quotes from the markers and then encodes. DeNormalizeInternalData swaps raw quotes for
 * markers and then HTML-decodes. All three return an empty string for null or empty input.
 */
using System.Web;

namespace PoweredBy.Domain.Utils.ObbeNo.Web.Utils
{
    public static class EncodeUtil
    {
        public const string DOUBLE_QUOTE_ENCODED_SEQUENCE = "*#double_quote#*";

        public const string SINGLE_QUOTE_ENCODED_SEQUENCE = "*#single_quote#*";

        public static string Normalize(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Every double quote becomes a single quote before encoding, so the encoded result
            // holds no double-quote entity.
            return HttpUtility.HtmlEncode(value.Replace('"', '\''));
        }

        public static string NormalizeInternalData(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Markers are restored before encoding, so the recovered quotes are HTML-encoded along
            // with the rest.
            return HttpUtility.HtmlEncode(value.Replace(SINGLE_QUOTE_ENCODED_SEQUENCE, "'")
                    .Replace(DOUBLE_QUOTE_ENCODED_SEQUENCE, "\""));
        }

        public static string DeNormalizeInternalData(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Quotes are swapped for markers before decoding, so quotes that come from entities
            // such as &quot; stay literal quotes rather than becoming markers.
            return HttpUtility.HtmlDecode(value.Replace("'", SINGLE_QUOTE_ENCODED_SEQUENCE)
                    .Replace("\"", DOUBLE_QUOTE_ENCODED_SEQUENCE));
        }
    }
}
