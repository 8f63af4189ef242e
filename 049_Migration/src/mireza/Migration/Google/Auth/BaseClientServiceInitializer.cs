/*
 * Builds the shared settings for Google API clients: service-account authorization, application
 * name, exponential back-off on exceptions, and uncompressed transfers.
 */
using mireza.Common;
using Google.Apis.Http;
using Google.Apis.Services;
using NLog;

namespace mireza.Migration.Google.Auth
{
    public class BaseClientServiceInitializer : IBaseClientServiceInitializer
    {
        private static Logger _logger = LogManager.GetLogger("BaseClientServiceInitializer");

        public BaseClientService.Initializer GetInitializer(ServiceAccountCredentialArguments arguments, string applicationName)
        {
            // An empty name or null arguments throw here, before any authorizer is built.
            ThrowIf.Argument.IsEmpty(applicationName, nameof(applicationName));
            ThrowIf.Argument.IsNull(arguments, nameof(arguments));

            // Each call returns a new Initializer with its own ServiceAccountAuthorizer bound to
            // the given arguments.
            var initializer = new BaseClientService.Initializer
            {
                HttpClientInitializer = new ServiceAccountAuthorizer(arguments),
                ApplicationName = applicationName,
                DefaultExponentialBackOffPolicy = ExponentialBackOffPolicy.Exception,
                GZipEnabled = false
            };

            return initializer;
        }
    }
}
