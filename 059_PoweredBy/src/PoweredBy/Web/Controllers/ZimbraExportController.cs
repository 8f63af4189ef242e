/*
 * Serves the Zimbra export settings through the shared configuration controller and masks the
 * admin password. Get replaces the password with a fixed mask, and Post turns that mask back into
 * the stored password before the base save runs.
 */
using System.Web.Http;
using AutoMapper;
using MelveVia.Grpc.Common.Models;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class ZimbraExportController : StandardConfigController<ZimbraSettingsExportModel, Domain.ConfigurationModels.Domain.ZimbraSettingsExport, ZimbraSettingsExportAdvancedModel,
        Domain.ConfigurationModels.Domain.ZimbraSettingsExportAdvanced>
    {
        public ZimbraExportController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        public override ActionResult<ZimbraSettingsExportModel> Get()
        {
            var res = base.Get();

            // Value is null when the base returned a non-model result, and that result passes
            // through unchanged.
            if (res.Value != null)
            {
                res.Value.AdminPassword = "******";
            }

            return res;
        }

        public override NotificationActionResult Post(ZimbraSettingsExportModel model)
        {
            // Only an exact match with the mask restores the stored password. Any other value,
            // including an empty one, is saved as sent.
            if (model.AdminPassword == "******")
            {
                model.AdminPassword = ConfigurationProvider.Configuration.ZimbraAdminPassword;
            }

            return base.Post(model);
        }
    }
}
