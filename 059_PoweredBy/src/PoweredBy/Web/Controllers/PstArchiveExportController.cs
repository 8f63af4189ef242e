/*
 * Binds the generic StandardConfigController to the PST export settings types (basic and advanced
 * models with their domain counterparts), and places it behind Web API authorization.
 */
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Web.Helpers;
using System.Web.Http;
using Swashbuckle.Swagger.Annotations;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class PstArchiveExportController :
        StandardConfigController<PstExportSettingsModel, PstExportSettings, PstExportAdvancedSettingsModel,
            PstExportAdvancedSettings>
    {
        /// <summary>
        /// Adds no state of its own and hands the dependencies straight to the base.
        /// </summary>
        public PstArchiveExportController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }
    }
}
