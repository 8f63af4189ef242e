/*
 * Gives administrators the installer URL held in the global settings database. GetInstaller
 * returns an empty string when no connection string is configured or when the settings hold no
 * URL. Otherwise it loads GlobalSettings from that connection, checks the schema and returns
 * InstallerUrl as plain text. On an exception it logs and audits the error, and the action returns
 * null.
 */
using System;
using System.Web.Mvc;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Common.Utils;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Common.User;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Localization;
using PoweredBy.Localization;
using PoweredBy.Web.Helpers;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class GlobalSettingsController : System.Web.Mvc.Controller
    {
        private readonly ICommonWebDependencies _dependencies;
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public GlobalSettingsController(ICommonWebDependencies dependencies)
        {
            _dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
        }

        #region Actions
        /// <summary>
        /// Access needs the Admin role on top of the general access-level check.
        /// </summary>
        [HttpGet, RoleAuthorize(UserRole.Admin), AuthorizeAction(AccessLevel.Default)]
        public string GetInstaller()
        {
            _logger.Info("Get Update URL");

            var actionResult = new ActionResult<string>();

            try
            {
                // The null-conditional reads treat a missing dependencies object, a missing
                // factory and an empty connection string alike as not configured.
                if (string.IsNullOrEmpty(_dependencies?.ConnectionFactory?.ConnectionString))
                {
                    _logger.Warn("Not configured yet");
                    return string.Empty;
                }

                // Built on each call from the current connection string, using the provider chosen
                // by ConfigurationDatabaseProvider.
                var globalSettings = new GlobalSettings(_dependencies.ConnectionFactory.ConnectionString, ConfigurationDatabaseProvider.GetDatabaseProvider());

                globalSettings.Load();
                // The URL is read only after both Load and CheckSchema have returned without
                // throwing.
                globalSettings.CheckSchema();
             
                if (!string.IsNullOrEmpty(globalSettings.InstallerUrl))
                {
                    return globalSettings.InstallerUrl;
                }

                _logger.Warn("No Installer URL");
                return string.Empty;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, Localizer.Get("Controller_GetGlobalSettings_Error"));
                // The audit is attempted only when the dependencies object exists.
                _dependencies?.AuditManager.AuditError(AuditMessage.Create("Error_Getting_Global_Settings_Action_A6"), ex);

                actionResult.Status = new Status()
                {
                    Success = false,
                    Message = Localizer.Get("Controller_GetGlobalSettings_Error")
                };
            }

            return null;
        }
        #endregion
    }
}
