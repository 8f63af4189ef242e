/*
 * Holds an error body returned by a token request, mapping its snake_case JSON keys (error,
 * error_description, error_codes and the rest) onto plain properties through JsonProperty
 * attributes, with private fields holding the data. Keys absent from the JSON leave their property
 * null, so callers must check each one before use.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace mireza.Migration.Core  // the newer callers (029, 025) find it with Core's other O365 group classes
{
    public class GraphTokenError
    {
        private string error;
        private string error_description;
        /// <summary>
        /// Read from a JSON array of integers; stays null, not empty, when the error_codes key is
        /// missing.
        /// </summary>
        private IList<int> error_codes;
        /// <summary>
        /// Typed as string rather than DateTime, so callers compare or parse it themselves.
        /// </summary>
        private string timestamp;
        private string trace_id;
        private string correlation_id;
        private string error_uri;

        [JsonProperty("error")]
        public string Error
        {
            get => error;
            set => error = value;
        }
        
        [JsonProperty("error_description")]
        public string ErrorDescription
        {
            get => error_description;
            set => error_description = value;
        }
        
        [JsonProperty("error_codes")]
        public IList<int> ErrorCodes
        {
            get => error_codes;
            set => error_codes = value;
        }
        
        [JsonProperty("timestamp")]
        public string Timestamp
        {
            get => timestamp;
            set => timestamp = value;
        }
        
        [JsonProperty("trace_id")]
        public string TraceId
        {
            get => trace_id;
            set => trace_id = value;
        }
        
        [JsonProperty("correlation_id")]
        public string CorrelationId
        {
            get => correlation_id;
            set => correlation_id = value;
        }
        
        [JsonProperty("error_uri")]
        public string ErrorUri
        {
            get => error_uri;
            set => error_uri = value;
        }
    }
}
