/*
 * Serves the IMAP export settings through StandardConfigController and lists the special folders
 * of the configured IMAP account. Get masks AdminPassword and, when AdvancedSettings exists,
 * TestPassword. Post turns each placeholder back into the stored ImapAdminPassword or
 * ImapTestPassword. GetSpecialFolders works from the saved configuration, not the request. It
 * exports as ImapAdminName with ImapAdminPassword and returns the folders as a JSON string.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.Imap;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Web.Common;
using PoweredBy.Web.Helpers;
using System;
using System.Web.Http;
using Notification = PoweredBy.Web.Models.Notifications;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class ImapExportController : StandardConfigController<ImapExportModel, PoweredBy.Domain.ConfigurationModels.Domain.ImapExport, ImapExportAdvancedModel, PoweredBy.Domain.ConfigurationModels.Domain.ImapExportAdvanced>
    {
        public ImapExportController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        /// <summary>
        /// Static NLog logger, used when fetching special folders fails.
        /// </summary>
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public override ActionResult<ImapExportModel> Get()
        {
            var response = base.Get();

            if (response.Value != null)
            {
                response.Value.AdminPassword = CommonConstants.MaskedPassword;
                // AdvancedSettings may be null, so the test password is masked only when it
                // exists.
                if (response.Value.AdvancedSettings != null)
                {
                    response.Value.AdvancedSettings.TestPassword = CommonConstants.MaskedPassword;
                }
            }

            return response;
        }

        public override Notification.NotificationActionResult Post(ImapExportModel model)
        {
            // An unchanged placeholder keeps the saved admin password; a new value replaces it.
            if (model.AdminPassword == CommonConstants.MaskedPassword)
            {
                model.AdminPassword = ConfigurationProvider.Configuration.ImapAdminPassword;
            }
            // Checks AdvancedSettings for null before comparing, so a model without it skips the
            // test password restore.
            if (model.AdvancedSettings != null && model.AdvancedSettings.TestPassword == CommonConstants.MaskedPassword)
            {
                model.AdvancedSettings.TestPassword = ConfigurationProvider.Configuration.ImapTestPassword;
            }
            return base.Post(model);
        }

        /// <summary>
        /// Fetch special folders of IMAP account
        /// </summary>
        /// <returns></returns>
        [HttpGet, AuthorizeAction(AccessLevel.Anonymous)]
        public ActionResult<string> GetSpecialFolders()
        {
            try
            {
                var configModel = ConfigurationProvider.Configuration;
                // Built from the saved configuration, so unsaved edits on the page don't affect
                // the listed folders; the fourth argument is passed as null.
                var imapExporter = new GenericImapExporter(ConfigurationProvider.Configuration,
                    new UserConfiguration(configModel) { ExportName = configModel.ImapAdminName, Password = configModel.ImapAdminPassword }, new UserStatistics(), null);

                var specialFoldersResult = imapExporter.GetSpecialFolders();
                // On success the Value holds the serialized folder result as a JSON string, with a
                // positive Status.
                return new ActionResult<string>()
                {
                    Status = new Status(true),
                    Value = JsonConvert.SerializeObject(specialFoldersResult)
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception while trying to fetch special folders!");
                this.Dependencies.AuditManager.AuditError("Exception while trying to fetch special folders", ex);

                // On failure, no Value is set, and Status carries false with the localized
                // GetSpecialFolders_FailMessage text.
                return new ActionResult<string>()
                {
                    Status = new Status(false, this.Dependencies.LocalizationProvider.Get("GetSpecialFolders_FailMessage"))
                };
            }
        }
    }
}
