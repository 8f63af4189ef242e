/*
 * Handles the Exchange import configuration through StandardConfigController. Get masks
 * AdminPassword with CommonConstants.MaskedPassword. Post restores ExchangeWsAdminPassword when
 * the placeholder comes back. Post also rewrites ApplicationImpersonation authentication to Basic
 * before saving, so that method is never stored through this controller.
 */
using System.Web.Http;
using mireza.Migration.Core;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Web.Helpers;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class ExchangeImportController : StandardConfigController<ExchangeImportModel, ExchangeNewVersionImport, ExchangeImportAdvancedModel, ExchangeNewVersionImportAdvanced>
    {
        public ExchangeImportController(ICommonWebDependencies dependencies) :
            base(dependencies)
        {
        }
        public override MelveVia.Grpc.Common.Models.ActionResult<ExchangeImportModel> Get()
        {
            var data = base.Get();

            if (data.Value != null)
            {
                data.Value.AdminPassword = CommonConstants.MaskedPassword;
            }

            return data;
        }
        public override Models.Notifications.NotificationActionResult Post(ExchangeImportModel model)
        {
            // Only the exact placeholder triggers the restore; any other value is treated as a new
            // password.
            if (model.AdminPassword == CommonConstants.MaskedPassword)
            {
                model.AdminPassword = ConfigurationProvider.Configuration.ExchangeWsAdminPassword;
            }

            // This runs after the password step; every other authentication method passes through
            // unchanged.
            if (model.AdvancedSettings.AuthenticationMethod == ExchangeWSAuthenticationMethod.ApplicationImpersonation)
            {
                model.AdvancedSettings.AuthenticationMethod = ExchangeWSAuthenticationMethod.Basic;
            }

            return base.Post(model);
        }

    }
}
