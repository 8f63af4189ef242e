// Stand-in for Swashbuckle 5.x (Swashbuckle.Core): configuration of the Swagger document and UI and
// the route swagger/docs/{apiVersion}, which writes a Swagger 2.0 document of the API's paths
// (from Web API's ApiExplorer) after the registered document filters have run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Routing;
using Newtonsoft.Json;
using Swashbuckle.Swagger;

namespace Swashbuckle.Application
{
    public class ApiKeySchemeBuilder
    {
        internal readonly SecurityScheme Scheme = new SecurityScheme { type = "apiKey" };

        public ApiKeySchemeBuilder Description(string description) { Scheme.description = description; return this; }

        public ApiKeySchemeBuilder Name(string name) { Scheme.name = name; return this; }

        public ApiKeySchemeBuilder In(string location) { Scheme.@in = location; return this; }
    }

    public class SwaggerDocsConfig
    {
        internal Func<IEnumerable<ApiDescription>, ApiDescription> ConflictResolver = d => d.First();
        internal readonly List<Func<IDocumentFilter>> DocumentFilters = new List<Func<IDocumentFilter>>();
        internal readonly List<string> XmlCommentFiles = new List<string>();
        internal readonly Dictionary<string, ApiKeySchemeBuilder> ApiKeys = new Dictionary<string, ApiKeySchemeBuilder>();
        internal readonly SchemaRegistry Registry = new SchemaRegistry();
        internal IList<string> SchemeList;
        internal Info ApiInfo = new Info { version = "v1", title = "API" };

        public void ResolveConflictingActions(Func<IEnumerable<ApiDescription>, ApiDescription> conflictingActionsResolver)
            => ConflictResolver = conflictingActionsResolver ?? throw new ArgumentNullException(nameof(conflictingActionsResolver));

        public void UseFullTypeNameInSchemaIds() => Registry.UseFullTypeNameInSchemaIds = true;

        public void DocumentFilter<TFilter>() where TFilter : IDocumentFilter, new() => DocumentFilters.Add(() => new TFilter());

        public void IncludeXmlComments(string filePath) => XmlCommentFiles.Add(filePath);

        public void Schemes(IEnumerable<string> schemes) => SchemeList = schemes.ToList();

        public Info SingleApiVersion(string version, string title) => ApiInfo = new Info { version = version, title = title };

        public void DescribeAllEnumsAsStrings(bool camelCase = false) => Registry.DescribeAllEnumsAsStrings = true;

        public ApiKeySchemeBuilder ApiKey(string name)
        {
            var builder = new ApiKeySchemeBuilder();
            ApiKeys[name] = builder;
            return builder;
        }
    }

    public class SwaggerUiConfig
    {
        internal bool ValidatorDisabled;
        internal readonly Dictionary<string, string> ApiKeySupport = new Dictionary<string, string>();

        public void DisableValidator() => ValidatorDisabled = true;

        public void EnableApiKeySupport(string name, string apiKeyIn) => ApiKeySupport[name] = apiKeyIn;
    }

    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration _httpConfig;

        internal SwaggerEnabledConfiguration(HttpConfiguration httpConfig)
        {
            _httpConfig = httpConfig;
        }

        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure = null)
        {
            var config = new SwaggerUiConfig();
            configure?.Invoke(config);
            _httpConfig.Properties["swashbuckle.ui"] = config;
        }
    }

    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure = null)
            => EnableSwagger(httpConfig, "swagger/docs/{apiVersion}", configure);

        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, string routeTemplate, Action<SwaggerDocsConfig> configure = null)
        {
            var config = new SwaggerDocsConfig();
            configure?.Invoke(config);
            httpConfig.Routes.MapHttpRoute("swagger_docs" + routeTemplate, routeTemplate, null, null, new SwaggerDocsHandler(httpConfig, config));
            return new SwaggerEnabledConfiguration(httpConfig);
        }
    }

    internal sealed class SwaggerDocsHandler : HttpMessageHandler
    {
        private readonly HttpConfiguration _httpConfig;
        private readonly SwaggerDocsConfig _config;

        public SwaggerDocsHandler(HttpConfiguration httpConfig, SwaggerDocsConfig config)
        {
            _httpConfig = httpConfig;
            _config = config;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var explorer = _httpConfig.Services.GetApiExplorer();
            var doc = new SwaggerDocument
            {
                info = _config.ApiInfo,
                basePath = request.GetRequestContext()?.VirtualPathRoot ?? "/",
                schemes = _config.SchemeList,
                securityDefinitions = _config.ApiKeys.ToDictionary(k => k.Key, k => k.Value.Scheme)
            };
            foreach (var group in explorer.ApiDescriptions.GroupBy(d => "/" + d.RelativePath.Split('?')[0]))
            {
                var item = new PathItem();
                foreach (var byMethod in group.GroupBy(d => d.HttpMethod.Method.ToLowerInvariant()))
                {
                    var description = _config.ConflictResolver(byMethod);
                    var operation = new Operation
                    {
                        operationId = description.ActionDescriptor.ControllerDescriptor.ControllerName + "_" + description.ActionDescriptor.ActionName,
                        summary = description.Documentation,
                        tags = new List<string> { description.ActionDescriptor.ControllerDescriptor.ControllerName }
                    };
                    switch (byMethod.Key)
                    {
                        case "get": item.get = operation; break;
                        case "put": item.put = operation; break;
                        case "post": item.post = operation; break;
                        case "delete": item.delete = operation; break;
                        case "patch": item.patch = operation; break;
                        case "head": item.head = operation; break;
                        case "options": item.options = operation; break;
                    }
                }
                doc.paths[group.Key] = item;
            }
            foreach (var filter in _config.DocumentFilters) filter().Apply(doc, _config.Registry, explorer);

            var json = JsonConvert.SerializeObject(doc, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
        }
    }
}
