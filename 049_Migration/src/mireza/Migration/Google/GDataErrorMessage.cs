using Newtonsoft.Json;

namespace mireza.Migration.Google
{
    /// <summary>
    /// The GData error message.
    /// 
    /// e.g:
    /// {
    /// 	"error":"invalid_request",
    /// 	"error_description":"Precondition failed: 'expiry' must be between
    /// now and one month from now"
    /// }
    /// </summary>
    public class GDataErrorMessage
    {
        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public string error { get; set; }

        /// <summary>
        /// Gets or sets the error description.
        /// </summary>
        /// <value>
        /// The error description.
        /// </value>
        public string error_description { get; set; }
        
        /// <summary>
        /// Returns the description from a JSON error body, or the message unchanged when it is not
        /// such JSON or has no description.
        /// </summary>
        public static string TryGetErrorDescription(string exceptionMessage)
        {
            var result = exceptionMessage;
            try
            {
                var errorMessage =
                    JsonConvert.DeserializeObject<GDataErrorMessage>(exceptionMessage);
                if (errorMessage != null && !string.IsNullOrEmpty(errorMessage.error_description))
                {
                    result = errorMessage.error_description;
                }
            }
            catch
            {
                // ignored
            }

            return result;
        }
    }
}
