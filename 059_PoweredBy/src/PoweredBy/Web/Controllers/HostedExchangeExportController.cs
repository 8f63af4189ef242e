/*
 * Serves the Hosted Exchange export settings through StandardConfigController, hiding the admin
 * password and resolving provider choices. Get replaces AdminPassword with
 * CommonConstants.MaskedPassword. It loads the provider list from HostedExchangeProvidersHelper
 * and matches the saved provider and platform against it by Name. Post reverses the mask by
 * restoring the stored password when the placeholder comes back unchanged. It also forces Basic
 * authentication in place of Impersonation before saving.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Admin;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Domain.Common;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Web.Common;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using System.Linq;
using System.Web.Http;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class HostedExchangeExportController : StandardConfigController<HostedExchangeExportModel, PoweredBy.Domain.ConfigurationModels.Domain.HostedExchangeExport, HostedExchangeExportAdvancedModel, PoweredBy.Domain.ConfigurationModels.Domain.ExchangeNewVersionExportAdvanced>
    {
        public HostedExchangeExportController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        public override ActionResult<HostedExchangeExportModel> Get()
        {
            var response = base.Get();

            if (response.Value != null)
            {
                // The real password never goes back to the client; Post recognises this
                // placeholder when it returns.
                response.Value.AdminPassword = CommonConstants.MaskedPassword;
            }

            if (response.Value != null)
            {
                response.Value.HostedExchangeProviders = HostedExchangeProvidersHelper.GetHostedExchangeProviders();
                // Replaces the saved provider with the matching entry from the current list, or
                // null when no name matches.
                var selectedProvider = response.Value.SelectedProvider = response.Value.HostedExchangeProviders.FirstOrDefault(e => e.Name == response.Value.SelectedProvider.Name);
                if (response.Value.SelectedProvider == null)
                {
                    // With no matched provider, the platform is cleared so it can't point into a
                    // provider that is not selected.
                    response.Value.SelectedPlatform = null;
                }
                else
                {
                    // The platform is looked up by Name only within the matched provider's
                    // Platforms, and becomes null if absent.
                    response.Value.SelectedPlatform = response.Value.SelectedProvider.Platforms.FirstOrDefault(e => e.Name == response.Value.SelectedPlatform.Name);
                }
            }

            return response;
        }

        public override NotificationActionResult Post(HostedExchangeExportModel model)
        {
            // An unchanged placeholder means the password was not edited, so the stored
            // ExchangeWsAdminPasswordExport is kept; any other value is saved as typed.
            if (model.AdminPassword == CommonConstants.MaskedPassword)
            {
                model.AdminPassword = ConfigurationProvider.Configuration.ExchangeWsAdminPasswordExport;
            }

            // Impersonation is not supported for export
            if (model.AdvancedSettings.AuthenticationMethod == ExchangeWSAuthenticationMethod.Impersonation)
            {
                model.AdvancedSettings.AuthenticationMethod = ExchangeWSAuthenticationMethod.Basic;
            }

            return base.Post(model);
        }
    }
}
