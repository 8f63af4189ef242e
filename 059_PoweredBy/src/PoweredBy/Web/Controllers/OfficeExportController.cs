/*
 * Serves the export configuration by reusing the base configuration controller's load and save,
 * adjusting the model on the way out and on the way in. On load it trims the stored certificate
 * path to a bare file name and fills the service URLs for the selected plan. On save it fills the
 * same URLs, then stores the certificate file through UpdateProjectFile before calling the base
 * Post.
 */
using System;
using NLog;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using PoweredBy.Common.Notification;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Localization;
using PoweredBy.Web.Models.Notifications;
using System.Web.Http;
using Pri.LongPath;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class OfficeExportController : StandardConfigController<OfficeExportModel, Domain.ConfigurationModels.Domain.OfficeExport, OfficeExportAdvancedModel, Domain.ConfigurationModels.Domain.OfficeExportAdvanced>
    {
        public OfficeExportController(Helpers.ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        private static readonly Logger Logger = LogManager.GetLogger(PowerByLogMessages.LoggerNames.OfficeExportController);

        public override ActionResult<OfficeExportModel> Get()
        {
            var configuration = base.Get();
            // A null Value means there is no model to adjust, so it is returned as is.
            if (configuration.Value != null)
            {
                if (!string.IsNullOrEmpty(configuration.Value.AdvancedSettings.MicrosoftGraphPfxCertificatePath))
                {
                    // Only the file name reaches the client; for example, a stored path ending in
                    // cert.pfx comes back as cert.pfx.
                    configuration.Value.AdvancedSettings.MicrosoftGraphPfxCertificatePath = Path.GetFileName(configuration.Value.AdvancedSettings.MicrosoftGraphPfxCertificatePath);
                }

                SetDefaultUrlsFromPlan(configuration.Value);
            }

            return configuration;
        }

        public override NotificationActionResult Post(OfficeExportModel model)
        {
            // This runs before the save, so when the platform condition holds, the URLs sent by
            // the client for the chosen plan are replaced.
            SetDefaultUrlsFromPlan(model);

            try
            {
                // UpdateProjectFile returns the path to store. A failure there is logged, audited
                // and returned as a server error, and the base save is skipped.
                model.AdvancedSettings.MicrosoftGraphPfxCertificatePath = UpdateProjectFile(model.AdvancedSettings.MicrosoftGraphPfxCertificatePath, "Microsoft Graph PFX Certificate");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                _dependencies.AuditManager.AuditError(PowerByLogMessages.Errors.OfficeExportSave, ex);

                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return base.Post(model);
        }

        private void SetDefaultUrlsFromPlan(OfficeExportModel resultValue)
        {
            // URLs are set only for the Exchange export platform, and plans other than the two
            // listed leave both URLs unchanged.
            if (ConfigurationProvider.Configuration.MigrationPlatform == MigrationPlatformExport.Exchange)
            {
                switch (resultValue.Office365PlanOption)
                {
                    case O365Plan.Germany:
                        resultValue.AdvancedSettings.DirectEwsUrl = "https://EWShosting.ö365.de/ews/Exchange.asmx";
                        resultValue.AdvancedSettings.AutoDiscoveryUrl = "https://autodiscover.ö365.de/autodiscover/autodiscover.svc";
                        break;
                    case O365Plan.Default:
                        resultValue.AdvancedSettings.DirectEwsUrl = "https://outlook.office365.com/ews/exchange.asmx";
                        resultValue.AdvancedSettings.AutoDiscoveryUrl = "https://autodiscover.ö365.de/autodiscover/autodiscover.svc";
                        break;
                }
            }
        }
    }
}
