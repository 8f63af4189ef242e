/*
 * Handles the export configuration for the new Exchange version through StandardConfigController,
 * adding only password masking. Get replaces the admin password with
 * CommonConstants.MaskedPassword before returning it. Post swaps that placeholder back for the
 * stored ExchangeWsAdminPasswordExport, so a form whose password was left untouched keeps the
 * saved value.
 */
using System.Web.Http;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Web.Helpers;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class ExchangeExportNewController : StandardConfigController<ExchangeExportNewModel, ExchangeNewVersionExport, ExchangeExportAdvancedNewModel, ExchangeNewVersionExportAdvanced>
    {
        public ExchangeExportNewController(ICommonWebDependencies dependencies) :
            base(dependencies)
        {
        }
        
        public override MelveVia.Grpc.Common.Models.ActionResult<ExchangeExportNewModel> Get()
        {
            var data = base.Get();
            // Masking is skipped when the base returned no value.
            if (data.Value != null)
            {
                data.Value.AdminPassword = CommonConstants.MaskedPassword;
            }

            return data;
        }

        public override Models.Notifications.NotificationActionResult Post(ExchangeExportNewModel model)
        {
            // Only the exact placeholder is replaced; any other posted value, including an empty
            // one, goes to the base save as it is.
            if (model.AdminPassword == CommonConstants.MaskedPassword)
            {
                model.AdminPassword = ConfigurationProvider.Configuration.ExchangeWsAdminPasswordExport;
            }

            return base.Post(model);
        }
    }
}
