using System.Web.Http;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Web.Helpers;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Settings of the Scalix source (server, admin account, test user), read and stored through
    /// the standard configuration controller, as the other source platforms' controllers are.
    /// </summary>
    [Authorize]
    public class ScalixExportController : StandardConfigController<ScalixSettingsExportModel, Domain.ConfigurationModels.Domain.ScalixSettingsExport, ScalixSettingsExportAdvancedModel,
        Domain.ConfigurationModels.Domain.ScalixSettingsExportAdvanced>
    {
        public ScalixExportController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }
    }
}
