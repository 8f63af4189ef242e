/*
 * Exposes the standard configuration endpoints for mail-archive export to authenticated users,
 * taking all behavior from StandardConfigController with the export settings models and their
 * domain counterparts.
 */
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Web.Helpers;
using System.Web;
using System.Web.Http;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class MailArchiveExportController : StandardConfigController<
        MailArchiveExportSettingsModel, MailArchiveExportSettings, 
        MailArchiveExportAdvancedSettingsModel, MailArchiveExportAdvancedSettings>
    {
        public MailArchiveExportController(ICommonWebDependencies dependencies) 
            : base(dependencies)
        {
        }
    }
}
