using mireza.Common;
using Microsoft.Graph;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace mireza.Migration.ExchangeWS.O365Group
{
    public class GraphServiceClientBase
    {
        /// <summary>
        /// Static field, so every instance shares one token identifier; the last constructor call
        /// wins, and BuildClient reads this value regardless of which instance created it.
        /// </summary>
        private static string tokenIdentifier;
        private List<HttpStatusCode> _listOfRetryStatusCodes;
        private List<HttpStatusCode> _listOfReturnSafeSatusCodes;

        public GraphServiceClientBase(string tokenIdentifier)
        {
            // Rejects an empty identifier here so the shared static field is never overwritten
            // with an unusable value.
            ThrowIf.Argument.IsEmpty(tokenIdentifier, nameof(tokenIdentifier));
            // Assigns the static field, not an instance field, overwriting any identifier set by
            // an earlier instance.
            GraphServiceClientBase.tokenIdentifier = tokenIdentifier;
        }

        /// <summary>
        ///     Gets or Sets List of HttpStatusCodes which needs to Retries
        /// </summary>
        public List<HttpStatusCode> RetryStatusCodes
        {
            // Null until a caller assigns a list; readers must handle null.
            get => _listOfRetryStatusCodes;
            set => _listOfRetryStatusCodes = value;
        }

        /// <summary>
        ///      Gets or Sets List of HttpStatusCodes should we treat them as Safe StatusCodes
        /// </summary>
        public List<HttpStatusCode> SafeStatusCodes
        {
            get => _listOfReturnSafeSatusCodes;
            set => _listOfReturnSafeSatusCodes = value;
        }

        public string GetTokenIdentifier()
        {
            return tokenIdentifier;
        }

        /// <summary>
        ///     Build client with token
        /// </summary>
        public class BuildClient
        {
            public IGraphServiceClient GetServiceClient()
            {
                // Uses the shared static identifier, so the client reflects whichever
                // GraphServiceClientBase was constructed most recently.
                return BuildServiceClient(tokenIdentifier);
            }

            /// <summary>
            ///     Build client with token
            /// </summary>
            /// <returns>Returns Graph Service Client</returns>
            private IGraphServiceClient BuildServiceClient(string token)
            {
                // Checked again because BuildClient can be created without ever constructing
                // GraphServiceClientBase, leaving the static field null.
                ThrowIf.Argument.IsEmpty(token, "tokenIdentifier");

                // The token is looked up inside the delegate, once per request, so each call
                // carries the access token current at send time.
                return new GraphServiceClient(O365GroupConstants.BASE_GRAPH_URL,
                    new DelegateAuthenticationProvider(
                        async requestMessage =>
                        {
                            // Append the access token to the request.                        
                            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(
                                O365GroupConstants.AUTHENTICATION_SCHEMA_NAME, GraphServiceBase.GetAccessToken(token));

                            // Append User-Agent.
                            requestMessage.Headers.Add(O365GroupConstants.USER_AGENT,
                                VersionHelper.GetProductNameAppVersion());
                        }));
            }
        }
    }
}
