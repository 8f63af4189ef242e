// Stand-in for the Torletra client SDK: process-wide client settings (service addresses, proxy, client features).
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;

namespace Torletra
{
    /// <summary>Process-wide state the pipelines read: the client feature set and an optional proxy.</summary>
    public static class ApplicationContext
    {
        public static ClientConfig ClientConfig { get; set; } = new ClientConfig(null);

        public static ProxySettings Proxy { get; set; }
    }

    /// <summary>Client features as the accounts service returned them.</summary>
    public class ClientConfig
    {
        public ClientConfig(TorletraAccounts.v2.Data.ClientConfigResponse response)
        {
            MessageIntegrityAes256Gcm = response?.Features?.MessageIntegrityAes256Gcm ?? false;
        }

        public bool MessageIntegrityAes256Gcm { get; }
    }

    /// <summary>A web proxy for the client's HTTP calls.</summary>
    public class ProxySettings
    {
        public string Address { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>Base addresses of the Torletra web site (reader links) and key server (contracts):
    /// appSettings "TorletraWwwUri"/"TorletraAcmUri" or the environment variables TORLETRA_WWW_URI/TORLETRA_ACM_URI.</summary>
    public static class TorletraServiceUris
    {
        public static string WwwUri => Read("TorletraWwwUri", "TORLETRA_WWW_URI");
        public static string AcmUri => Read("TorletraAcmUri", "TORLETRA_ACM_URI");

        private static string Read(string key, string env)
        {
            var value = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrEmpty(value)) value = Environment.GetEnvironmentVariable(env);
            if (string.IsNullOrEmpty(value)) value = "https://127.0.0.1/";
            return value.EndsWith("/") ? value : value + "/";
        }
    }
}

namespace Torletra.Extensions
{
    public static class ProxyExtensions
    {
        /// <summary>An HTTP handler that sends through the proxy, with its credentials when given.</summary>
        public static HttpClientHandler ToHttpClientHandler(this ProxySettings proxy)
        {
            if (proxy == null || string.IsNullOrEmpty(proxy.Address)) return new HttpClientHandler();
            var webProxy = new WebProxy(proxy.Address);
            if (!string.IsNullOrEmpty(proxy.UserName))
                webProxy.Credentials = new NetworkCredential(proxy.UserName, proxy.Password);
            return new HttpClientHandler { Proxy = webProxy, UseProxy = true };
        }
    }
}

namespace TorletraAccounts.v2.Data
{
    public class ClientConfigResponse
    {
        public ClientConfigFeatures Features { get; set; }
    }

    public class ClientConfigFeatures
    {
        public bool MessageIntegrityAes256Gcm { get; set; }
    }
}

namespace Torletra.Analytics.Model
{
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>An analytics event: a name and its properties, with the client platform filled in.</summary>
    public class BaseEvent
    {
        public BaseEvent(string userId)
        {
            Properties = new Dictionary<string, string>
            {
                ["user.platform.channel"] = "desktop",
                ["user.platform.clientVersion"] = typeof(BaseEvent).Assembly.GetName().Version.ToString(),
                ["user.platform.clientCulture"] = CultureInfo.CurrentCulture.Name
            };
            if (!string.IsNullOrEmpty(userId)) Properties["user.id"] = userId;
        }

        public string Name { get; set; }

        public Dictionary<string, string> Properties { get; }
    }
}
