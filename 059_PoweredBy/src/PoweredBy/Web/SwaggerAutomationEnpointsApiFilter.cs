/*
 * Swagger document filter that keeps only paths whose key contains "/automation/", compared after
 * lowercasing. Every other path is removed from the generated document.
 */
using Swashbuckle.Swagger;
using Swashbuckle.Application;
using System.Web.Http.Description;
using System.Linq;
using System.Security.Claims;
using System;
using System.Collections.Generic;

namespace PoweredBy.Web
{
    public class SwaggerAutomationEnpointsApiFilter : IDocumentFilter
    {
        #region Constructors

        public SwaggerAutomationEnpointsApiFilter()
        {
        }

        #endregion

        #region Implementation of IDocumentFilter

        public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer)
        {
            // ToList copies the matching entries before any removal, so paths is not modified
            // while it is being enumerated.
            swaggerDoc.paths.Where(e => !e.Key.ToLower().Contains("/automation/")).ToList().ForEach(e => swaggerDoc.paths.Remove(e.Key));
        }

        #endregion
    }
}
