/*
 * Loads and saves the export settings without sending the admin or test password to the client,
 * and lists the IMAP special folders of the configured account. Get replaces both passwords with a
 * placeholder. Post swaps the placeholder back for the stored value, so a form submitted without
 * changes keeps the saved passwords.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using mireza.Migration.Imap;
using mireza.Migration.Oracle.Communications;
using NLog;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Notifications;
using System;
using System.Web.Http;

namespace PoweredBy.Web.Controllers
{
	[Authorize]
	public class OracleCommunicationsExportController : StandardConfigController<OracleCommunicationsExportModel, 
		PoweredBy.Domain.ConfigurationModels.Domain.OracleCommunicationsExport, OracleCommunicationsExportAdvancedModel, 
		PoweredBy.Domain.ConfigurationModels.Domain.OracleCommunicationsExportAdvanced>
	{
		public OracleCommunicationsExportController(ICommonWebDependencies dependencies) : base(dependencies) { }
		private static readonly Logger logger = LogManager.GetLogger(nameof(OracleCommunicationsExportController));

		public override ActionResult<OracleCommunicationsExportModel> Get()
		{
            var result = base.Get();

            if (result.Value != null)
            {
                // do not show password in client
                result.Value.AdminPassword = "[Not Shown]";
                if (result.Value.AdvancedSettings != null)
                {
                    result.Value.AdvancedSettings.TestPassword = "[Not Shown]";
                }
            }

            return result;
		}

        /// <summary>
        /// A password equal to the placeholder counts as unchanged. Any other value, including an
        /// empty one, replaces the saved password.
        /// </summary>
        public override NotificationActionResult Post(OracleCommunicationsExportModel model)
        {
            if (model.AdminPassword == "[Not Shown]")
                model.AdminPassword = ConfigurationProvider.Configuration.OracleCommunicationsAdminPassword;
            if (model.AdvancedSettings != null && model.AdvancedSettings.TestPassword == "[Not Shown]")
                model.AdvancedSettings.TestPassword = ConfigurationProvider.Configuration.OracleCommunicationsTestPassword;
            return base.Post(model);
        }

		/// <summary>
		/// Maps the saved configuration to IMAP settings and connects as the IMAP admin to read the
		/// special folders, which are returned as a JSON string. Any failure returns a localized
		/// generic error instead.
		/// </summary>
		[HttpGet]
		[AuthorizeAction(AccessLevel.Default)]
		public ActionResult<string> GetSpecialFolders()
        {
			try
			{
				var configuration = ImapConfigurationMapper.ImapConfiguration(ConfigurationProvider.Configuration);
				var credentialInfo = new UserConfiguration(configuration)
				{
					ExportName = configuration.ImapAdminName,
					Password = configuration.ImapAdminPassword,
				};
				var exporter = new GenericImapExporter(configuration, credentialInfo, 
					new UserStatistics(), null);

				var specialFolders = exporter.GetSpecialFolders();

				return new ActionResult<string>
				{
					Status = new Status(true),
					Value = Newtonsoft.Json.JsonConvert.SerializeObject(specialFolders),
				};
			}
			catch (Exception ex)
			{
				logger.Error(ex, "Error get special folders");
				Dependencies.AuditManager.AuditError("Audit_GetSpecialFolders", ex);

				return new ActionResult<string>
				{
					Status = new Status(false, Dependencies.LocalizationProvider.Get("Error_AnUnexpectedError"))
				};
			}
		}

	}
}
