/*
 * Sets up the JSON formatters for any API controller marked with this attribute, a plain one and a
 * HAL one, both writing enums as their names.
 */
namespace PoweredBy.Web.ZenroVoApi.Attributes
{
    using System;
    using System.Web.Http.Controllers;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Serialization;

    using WebApi.Hal;

    /// <summary>
    /// The api controller configuration.
    /// </summary>
    public class ApiControllerConfigAttribute : Attribute, IControllerConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApiControllerConfigAttribute"/> class.
        /// </summary>
        public ApiControllerConfigAttribute()
        {
        }

        /// <summary>
        /// The initialize.
        /// </summary>
        /// <param name="controllerSettings">
        /// The controller settings.
        /// </param>
        /// <param name="controllerDescriptor">
        /// The controller descriptor.
        /// </param>
        public void Initialize(HttpControllerSettings controllerSettings, HttpControllerDescriptor controllerDescriptor)
        {         
            // Clearing first drops every default formatter, so only the two JSON formatters added
            // below serve this controller.
            controllerSettings.Formatters.Clear();
            controllerSettings.Formatters.Add(new System.Net.Http.Formatting.JsonMediaTypeFormatter());
            var jsonHalFormatter = new JsonHalMediaTypeFormatter();
            jsonHalFormatter.SerializerSettings.Converters.Add(new StringEnumConverter());
            controllerSettings.Formatters.Add(jsonHalFormatter);  
            // JsonFormatter returns the first JSON formatter in the collection, which is the plain
            // one added above. So camel-case names and dropped nulls apply only to it, while the
            // HAL formatter gets just the enum converter.
            controllerSettings.Formatters.JsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            controllerSettings.Formatters.JsonFormatter.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
            controllerSettings.Formatters.JsonFormatter.SerializerSettings.Converters.Add(new StringEnumConverter());
        }
    }
}
