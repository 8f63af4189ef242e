/*
 * Plain data types for hosted Exchange settings. A provider groups named platforms, each with an
 * EWS endpoint, an autodiscovery endpoint and an Exchange version, and OAuthTokens carries an
 * access and refresh token pair.
 */
using mireza.Common;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PoweredBy.Domain.Common

{
    public class HostedExchangePlatform
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string EWSUrl { get; set; }
        public string AutoDiscoveryUrl { get; set; }
        public ExchangeVersion ExchangeVersion { get; set; }
    }

    public class HostedExchangeProvider
    {
        public string Name { set; get; }

        public List<HostedExchangePlatform> Platforms { get; set; }
    }

    public class OAuthTokens
    {
        /// <summary>
        /// JsonProperty maps the snake_case access_token and refresh_token fields of a token
        /// response onto these properties.
        /// </summary>
        [JsonProperty("access_token")]
        public string AccessToken { set; get; }


        [JsonProperty("refresh_token")]
        public string RefreshToken { set; get; }
    }
}
