/*
 * Prepares text for HTML. Normalize turns double quotes into single quotes and HTML-encodes.
 * NormalizeInternalData swaps each quote for a marker sequence, and DeNormalizeInternalData turns
 * the markers back before HTML-decoding. Null or empty input gives an empty string.
 */
namespace PoweredBy.Domain.Utils;

public static class EncodeUtil
{
    public const string DOUBLE_QUOTE_ENCODED_SEQUENCE = "*#double_quote#*";
    public const string SINGLE_QUOTE_ENCODED_SEQUENCE = "*#single_quote#*";

    public static string Normalize( string value )
    {
        if ( string.IsNullOrEmpty( value ) )
        {
            return string.Empty;
        }

        return System.Web.HttpUtility.HtmlEncode( value.Replace( '\"' , '\'' ) );
    }

    public static string NormalizeInternalData( string value )
    {
        if ( string.IsNullOrEmpty( value ) )
        {
            return string.Empty;
        }

        // Example: a"b becomes a*#double_quote#*b before encoding. The markers hold no characters
        // HtmlEncode changes, so DeNormalizeInternalData finds them intact.
        return System.Web.HttpUtility.HtmlEncode( value.Replace( "\"" , DOUBLE_QUOTE_ENCODED_SEQUENCE ).Replace( "'" , SINGLE_QUOTE_ENCODED_SEQUENCE ) );
    }

    public static string DeNormalizeInternalData( string value )
    {
        if ( string.IsNullOrEmpty( value ) )
        {
            return string.Empty;
        }

        return System.Web.HttpUtility.HtmlDecode( value.Replace( DOUBLE_QUOTE_ENCODED_SEQUENCE , "\"" ).Replace( SINGLE_QUOTE_ENCODED_SEQUENCE , "'" ) );
    }
}
