using PoweredBy.Localization;
using Swashbuckle.Application;
using System;
using System.Linq;
using System.Web.Http;
using System.Reflection;

namespace PoweredBy.Web
{
    public class SwaggerConfig
    {
        public SwaggerConfig()
        {
        }

        public static void Register()
        {
            var thisAssembly = typeof(SwaggerConfig).Assembly;

            GlobalConfiguration.Configuration
                .EnableSwagger(c =>
                {
                    // When several actions share a path and method, only the first description is
                    // documented and the rest are hidden.
                    c.ResolveConflictingActions(apiDescriptions => apiDescriptions.First());
                    // Full type names in schema ids keep identically named classes from different
                    // namespaces from colliding.
                    c.UseFullTypeNameInSchemaIds();

                    c.DocumentFilter<SwaggerAutomationEnpointsApiFilter>();

                    // The XML documentation file must exist in the application base directory
                    // under this exact name for Swagger to start.
                    c.IncludeXmlComments($"{AppDomain.CurrentDomain.BaseDirectory}PoweredBy.Web.XML");

                    //user can choose to use which protocol https / http to consume APIs. Here we decide which protocol is to be support for my current version of the APIs
                    c.Schemes(new[] { "http", "https" });

                    c.SingleApiVersion("v1", "Main");

                    //avoid enum with the name of the value, that is which are associated
                    c.DescribeAllEnumsAsStrings(false);

                    // Declares an Authorization header key so the UI can send a token with every
                    // request it tries out.
                    c.ApiKey("Authorization")
                        .Description("Authorize")
                        .Name("Authorization")
                        .In("header");
                })
                .EnableSwaggerUi(c =>
                {
                    c.DisableValidator(); //disable validator that avoid to use fake login

                    c.EnableApiKeySupport("Authorization", "header");
                });
        }
    }
}
