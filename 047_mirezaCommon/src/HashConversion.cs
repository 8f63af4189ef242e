/*
 * Two encodings for presenting a hash: byte-array string or Base64.
 */
namespace mireza.Common
{
    public enum HashConversion
    {
        ByteArrayString,
        Base64
    }
}
