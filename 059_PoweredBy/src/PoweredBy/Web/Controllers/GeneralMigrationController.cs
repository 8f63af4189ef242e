/*
 * Serves the general migration settings through StandardConfigController, reshaping them for the
 * form on Get and normalizing them on Post. Get first seeds and saves a domain replacement entry
 * when none exist. It then trims stored file paths to file names, sorts error reason modifications
 * by name, masks the proxy password, and copies the chat and failure-retry flags onto the model.
 * Post turns file references into project files via UpdateProjectFile, drops address domain
 * replacements with repeated names, and restores the stored proxy password when the mask is posted
 * back.
 */
using Pri.LongPath;
using System.Linq;
using MelveVia.Grpc.Common.Models;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Web.Helpers;
using Microsoft.Ajax.Utilities;
using System.Web.Http;
using mireza.Common.Configs;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class GeneralMigrationController : StandardConfigController<GeneralMigrationModel, GeneralMigration, GeneralMigrationAdvancedModel, GeneralMigrationAdvanced>
    {
        /// <summary>
        /// Read once from Dependencies in the constructor; it is used only to report
        /// FeatureFailureItemsRetryEnabled on Get.
        /// </summary>
        private readonly IFeaturesConfiguration _featuresConfiguration;
        public GeneralMigrationController(ICommonWebDependencies dependencies) :
            base(dependencies)
        {
            _featuresConfiguration = Dependencies.FeaturesConfiguration;
        }

        #region Actions
        [AuthorizeAction(AccessLevel.Default)]
        public override ActionResult<GeneralMigrationModel> Get()
        {
            // Seeding runs before base.Get, so the returned model already includes the new entry;
            // once any entry exists, this step is skipped.
            if (Dependencies.ConfigurationProvider.Configuration.DomainReplacements.Count == 0)
            {
                ConfigurationUtils.AutoFillFirstDomainReplacementItem(Dependencies.ConfigurationProvider.Configuration);
                // The entry is saved immediately, so simply reading these settings persists the
                // auto-filled item.
                Dependencies.ConfigurationProvider.SaveProperty(Dependencies.ConfigurationProvider.Configuration.DomainReplacements, nameof(Dependencies.ConfigurationProvider.Configuration.DomainReplacements));
            }

            var actionResult = base.Get();

            var advancedSettings = actionResult.Value.AdvancedSettings;

            // Only the file name goes to the client; for example, C:\data\replacements.csv is
            // shown as replacements.csv.
            if (!string.IsNullOrEmpty(advancedSettings.AddressReplacements))
            {
                advancedSettings.AddressReplacements = Path.GetFileName(advancedSettings.AddressReplacements);
            }

            if (!string.IsNullOrEmpty(advancedSettings.ImagePath))
            {
                actionResult.Value.AdvancedSettings.ImagePath = Path.GetFileName(advancedSettings.ImagePath);
            }

            // Sorting by Name gives the client a stable order whatever the stored order was.
            actionResult.Value.AdvancedSettings.ErrorReasonModifications = actionResult.Value.AdvancedSettings.ErrorReasonModifications.OrderBy(e => e.Name).ToList();

            if (actionResult.Value != null)
            {
                actionResult.Value.AdvancedSettings.Password = CommonConstants.MaskedPassword;
            }

            // MigrateChats comes from the configuration's GoogleExportMigrateChats value, not from
            // the model that base.Get built.
            actionResult.Value.MigrateChats = Dependencies.ConfigurationProvider.Configuration.GoogleExportMigrateChats;

            actionResult.Value.FeatureFailureItemsRetryEnabled = _featuresConfiguration.FeatureFailureItemsRetryEnabled;

            return actionResult;
        }

        [AuditAction("Audit_Saving_Advanced_Configuration_Action"), AuthorizeAction(AccessLevel.Default)]
        public override Models.Notifications.NotificationActionResult Post(GeneralMigrationModel model)
        {
            // Each file field is passed with its own configuration key, and the returned value
            // replaces what the client sent.
            model.AdvancedSettings.AddressReplacements = UpdateProjectFile(model.AdvancedSettings.AddressReplacements, "DomainReplacementsFile");
            model.AdvancedSettings.ImagePath = UpdateProjectFile(model.AdvancedSettings.ImagePath, "CustomImagePath");

            if (model.AdvancedSettings.AddressDomainReplacements != null && model.AdvancedSettings.AddressDomainReplacements.Count > 0)
            {
                // Keeps one entry per Name; for example, entries named a, a, b become one a and
                // one b. A null or empty list is left as it is.
                model.AdvancedSettings.AddressDomainReplacements = model.AdvancedSettings.AddressDomainReplacements.DistinctBy(a => a.Name).ToList();
            }

            // The mask maps back to the configuration's ProxyPassword, which is the value this
            // password field edits.
            if(model.AdvancedSettings.Password == CommonConstants.MaskedPassword)
            {
                model.AdvancedSettings.Password = ConfigurationProvider.Configuration.ProxyPassword;
            }

            return base.Post(model);
        }
        #endregion
    }
}
