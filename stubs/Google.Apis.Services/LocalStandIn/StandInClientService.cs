// Stand-in for the Google API service clients: the base of every stand-in service and request. The
// served BaseClientService/ClientServiceRequest do the HTTP work; the HTTP client ends in LocalGoogleHandler.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Discovery;
using Google.Apis.Download;
using Google.Apis.Http;
using Google.Apis.Requests;
using Google.Apis.Services;

namespace Google.Apis.LocalStandIn
{
    /// <summary>Hands every service an HTTP client whose handler is the local store.</summary>
    public sealed class StandInHttpClientFactory : HttpClientFactory
    {
        private readonly string user;
        public StandInHttpClientFactory(string user) { this.user = user; }
        protected override HttpMessageHandler CreateHandler(CreateHttpClientArgs args) => new LocalGoogleHandler(user);
    }

    /// <summary>Google sign-in stand-in: the local store needs no token, it only needs to know whose data is asked for.</summary>
    public static class StandInSignIn
    {
        public static string ActingUser(IConfigurableHttpClientInitializer initializer)
        {
            switch (initializer)
            {
                case ServiceAccountCredential sa: return sa.User ?? sa.Id;
                case GoogleCredential gc: return ActingUser(gc.UnderlyingCredential as IConfigurableHttpClientInitializer);
                case UserCredential uc: return uc.UserId;
                case null: return null;
                default:
                    // A caller's own authorizer: the account it signs in for (GetAccountName() or a User property).
                    var type = initializer.GetType();
                    var method = type.GetMethod("GetAccountName", Type.EmptyTypes);
                    if (method != null && method.ReturnType == typeof(string)) return (string)method.Invoke(initializer, null);
                    var property = type.GetProperty("User") ?? type.GetProperty("UserId");
                    return property != null && property.PropertyType == typeof(string) ? (string)property.GetValue(initializer) : null;
            }
        }

        public static BaseClientService.Initializer Prepare(BaseClientService.Initializer initializer)
        {
            initializer = initializer ?? new BaseClientService.Initializer();
            string user = ActingUser(initializer.HttpClientInitializer);
            return new BaseClientService.Initializer
            {
                ApplicationName = initializer.ApplicationName,
                GZipEnabled = false,
                HttpClientFactory = new StandInHttpClientFactory(user),
                DefaultExponentialBackOffPolicy = initializer.DefaultExponentialBackOffPolicy,
            };
        }
    }

    public abstract class StandInClientService : BaseClientService
    {
        private readonly string name;
        private readonly string basePath;

        protected StandInClientService(Initializer initializer, string name, string basePath)
            : base(StandInSignIn.Prepare(initializer))
        {
            this.name = name;
            this.basePath = basePath;
        }

        public override string Name => name;
        public override string BaseUri => LocalStandInSettings.Host + basePath;
        public override string BasePath => basePath;
        public override string BatchUri => LocalStandInSettings.Host + "batch/" + name + "/batch";
        public override string BatchPath => "batch/" + name + "/batch";
        public override IList<string> Features => new string[0];
    }

    /// <summary>A request of a stand-in service: method, path and parameters as the REST API names them.</summary>
    public abstract class StandInRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        private readonly string methodName;
        private readonly string restPath;
        private readonly string httpMethod;

        protected StandInRequest(IClientService service, string methodName, string httpMethod, string restPath)
            : base(service)
        {
            this.methodName = methodName;
            this.httpMethod = httpMethod;
            this.restPath = restPath;
            InitParameters();
        }

        public override string MethodName => methodName;
        public override string HttpMethod => httpMethod;
        public override string RestPath => restPath;

        /// <summary>Selector of the fields to return; the local store returns whole resources.</summary>
        [Util.RequestParameter("fields", Util.RequestParameterType.Query)]
        public virtual string Fields { get; set; }

        [Util.RequestParameter("quotaUser", Util.RequestParameterType.Query)]
        public virtual string QuotaUser { get; set; }

        /// <summary>Whether the reply is indented; the local store ignores it.</summary>
        [Util.RequestParameter("prettyPrint", Util.RequestParameterType.Query)]
        public virtual bool? PrettyPrint { get; set; }

        /// <summary>The request body, where the method has one.</summary>
        protected virtual object Body => null;

        protected override object GetBody() => Body;

        protected override void InitParameters()
        {
            base.InitParameters();
            if (restPath == null) return;
            foreach (var prop in GetType().GetProperties())
            {
                foreach (Util.RequestParameterAttribute a in prop.GetCustomAttributes(typeof(Util.RequestParameterAttribute), true))
                {
                    if (RequestParameters.ContainsKey(a.Name)) continue;
                    bool path = a.Type == Util.RequestParameterType.Path;
                    RequestParameters.Add(a.Name, new Parameter
                    {
                        Name = a.Name,
                        IsRequired = path,
                        ParameterType = path ? "path" : "query",
                        Pattern = path && restPath.Contains("{+" + a.Name + "}") ? "^.*$" : null,
                    });
                }
            }
        }

        /// <summary>The download that the REST API answers with alt=media.</summary>
        public virtual MediaDownloader MediaDownloader => new MediaDownloader(Service);

        public virtual IDownloadProgress Download(Stream stream)
        {
            string url = GenerateRequestUri();
            url += (url.Contains("?") ? "&" : "?") + "alt=media";
            return MediaDownloader.Download(url, stream);
        }
    }
}
