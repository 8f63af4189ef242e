using System;

namespace mireza.Migration.SharePoint
{
    /// <summary>Result codes of an imported document or folder (HTTP status codes, as in other batch results).</summary>
    public enum ImportResult
    {
        Success = 200,
        RequestException = 500,
    }

    /// <summary>A SharePoint request failed because the server could not decode the item's name or content.</summary>
    [Serializable]
    public class DecodingException : Exception
    {
        public DecodingException(string message) : base(message)
        {
        }

        public DecodingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
