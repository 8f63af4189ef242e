// Stand-in for Swashbuckle 5.x (Swashbuckle.Core): the Swagger 2.0 document model that document
// filters change, and the annotation namespace.
using System;
using System.Collections.Generic;
using System.Web.Http.Description;

namespace Swashbuckle.Swagger
{
    public class Info
    {
        public string version;
        public string title;
    }

    public class Operation
    {
        public string operationId;
        public string summary;
        public List<string> tags;
    }

    public class PathItem
    {
        public Operation get;
        public Operation put;
        public Operation post;
        public Operation delete;
        public Operation patch;
        public Operation head;
        public Operation options;
    }

    public class SecurityScheme
    {
        public string type;
        public string description;
        public string name;
        public string @in;
    }

    public class SwaggerDocument
    {
        public string swagger = "2.0";
        public Info info;
        public string basePath;
        public IList<string> schemes;
        public IDictionary<string, PathItem> paths = new Dictionary<string, PathItem>();
        public IDictionary<string, SecurityScheme> securityDefinitions;
    }

    public class SchemaRegistry
    {
        public bool DescribeAllEnumsAsStrings { get; set; }

        public bool UseFullTypeNameInSchemaIds { get; set; }
    }

    public interface IDocumentFilter
    {
        void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer);
    }
}

namespace Swashbuckle.Swagger.Annotations
{
    /// <summary>Documents a response of an action: HTTP status, description and body type.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerResponseAttribute : Attribute
    {
        public SwaggerResponseAttribute(System.Net.HttpStatusCode statusCode, string description = null, Type type = null)
        {
            StatusCode = (int)statusCode;
            Description = description;
            Type = type;
        }

        public SwaggerResponseAttribute(int statusCode, string description = null, Type type = null)
        {
            StatusCode = statusCode;
            Description = description;
            Type = type;
        }

        public int StatusCode { get; }

        public string Description { get; }

        public Type Type { get; }
    }
}
