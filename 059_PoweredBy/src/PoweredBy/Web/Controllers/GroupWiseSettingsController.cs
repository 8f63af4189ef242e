/*
 * Exposes GroupWise settings and advanced settings through the shared configuration controller for
 * authenticated callers only; all behaviour comes from the base class.
 */
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Web.Helpers;
using System.Web.Http;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class GroupWiseSettingsController : StandardConfigController<GroupWiseSettingsModel, GroupWiseSettings, GroupWiseSettingsAdvancedModel, GroupWiseSettingsAdvanced>
    {
        public GroupWiseSettingsController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }
    }
}
