using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Google
{
    /// <summary>
    /// The protected serialization constructor lets this exception be rebuilt after being
    /// serialized under .NET Framework.
    /// </summary>
    [Serializable]
    public class GoogleScopeException : Exception
    {
        public GoogleScopeException()
        {
        }

        public GoogleScopeException(string message)
            : base(message)
        {
        }

        public GoogleScopeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected GoogleScopeException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }
    }

    /// <summary>
    ///     Class to construct scope errors based on configuration and message type.
    /// </summary>
    public class GoogleScopeHelper
    {
        /// <summary>
        ///     Default Constructor
        /// </summary>
        public GoogleScopeHelper()
        {
        }

        /// <summary>
        ///     Parses the scopeMessage based on the ScopeMessageType set and the configuration.
        /// </summary>
        /// <param name="configuration">Configuration</param>
        /// <param name="scope">Scope Message Type</param>
        /// <returns>Returns the appropriate scopeMessage</returns>
        public static string GetScopeErrorMessage(Core.Configuration configuration,
            bool? isExport, ScopeMessageType scope = ScopeMessageType.Unknown)
        {
            var scopeMessage = string.Empty;
            // Scopes are added only for mail errors with a known direction. Otherwise the message
            // is just the rate-limit note.
            if (scope == ScopeMessageType.Mail && isExport.HasValue)
            {
                // The leading space keeps the scope list apart from the sentence it is appended
                // to.
                scopeMessage += " Required scopes: " + ServiceBase.GetMailScopes(configuration, isExport.Value);
            }

            return "See https://developers.google.com/drive/v2/web/handle-errors for more information on rate limitations."
                   + scopeMessage;
        }
    }
}
