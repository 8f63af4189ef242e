/*
 * Generic base for configuration controllers. Each derived controller names its view model, its
 * domain model and their advanced forms, and gets actions to read the stored settings, read
 * defaults, and save and validate them. Reads go through private helpers that wrap the base
 * GetModel overloads in a successful ActionResult. Saves go through SaveSettings with a localized
 * success key, and two protected helpers store an uploaded file as a configuration file.
 */
using System;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using NLog;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.ConfigurationModels.Domain;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using mireza.Common.Extensions;
using MigrationConfiguration = mireza.Migration.Core.Configuration;


namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// TViewModel must implement IConfigurationModel of TAdvancedViewModel, which ties each view
    /// model to its advanced form; both domain types must be classes.
    /// </summary>
    [Authorize]
    public class StandardConfigController<TViewModel, TDomain, TAdvancedViewModel, TAdvancedDomain> : BaseConfigApiController, IConfiguration<TViewModel> where TViewModel : IConfigurationModel<TAdvancedViewModel> where TDomain : class where TAdvancedDomain : class
    {
        /// <summary>
        /// GetDefault writes this value into the password fields of a default configuration in
        /// place of a real one.
        /// </summary>
        protected const string PasswordPlaceholder = "ad47\u00A0612a2a";

        // The settings read in the ActionResult form the actions return: GetModel of the base with a
        // success status; no configuration given reads the stored one.
        private ActionResult<TVm> GetSettingsModel<TVm, TDom>() where TDom : class
            => new ActionResult<TVm> { Value = GetModel<TVm, TDom>(), Status = new Status(true) };

        private ActionResult<TVm> GetSettingsModel<TVm, TAdv, TDom, TAdvDom>(Configuration configuration)
            where TVm : IConfigurationModel<TAdv> where TDom : class where TAdvDom : class
            => new ActionResult<TVm> { Value = GetModel<TVm, TAdv, TDom, TAdvDom>(configuration ?? ConfigurationProvider.Configuration), Status = new Status(true) };
        private static readonly Logger logger = LogManager.GetLogger(nameof(StandardConfigController<TViewModel, TDomain, TAdvancedViewModel, TAdvancedDomain>));

        /// <summary>
        /// Set in this constructor, which runs before any derived constructor, so a derived class
        /// can assign its own keys there.
        /// </summary>
        protected string UpdateSuccessMessageResourceKey { get; set; }
        protected string UpdateAdvancedSuccessMessageResourceKey { get; set; }

        public StandardConfigController(
            ICommonWebDependencies dependencies) : base(dependencies)
        {
            UpdateSuccessMessageResourceKey = "STR_OptionsWereSavedMsg";
            UpdateAdvancedSuccessMessageResourceKey = "STR_OptionsWereSavedMsg";
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.NotAudited)]
        public virtual TViewModel GetModel()
        {
            // Goes through the virtual Get, so a derived override of Get also changes what this
            // returns.
            return this.Get().Value;
        }

        [AuthorizeAction(AccessLevel.NotAudited)]
        public TViewModel GetSummaryModel()
        {
            // Uses the two-type GetModel overload with no advanced types, and does not go through
            // Get or its overrides.
            return GetSettingsModel<TViewModel, TDomain>().Value;
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.NotAudited)]
        public virtual ActionResult<TViewModel> Get()
        {
            return GetSettingsModel<TViewModel, TAdvancedViewModel, TDomain, TAdvancedDomain>(null);
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.NotAudited)]
        public virtual ActionResult<TViewModel> GetDefault()
        {
            // Starts from a new configuration's defaults rather than the stored one. The view
            // model instance is used only for the type checks below, and Activator.CreateInstance
            // needs TViewModel to have a public parameterless constructor.
            var migrationConfiguration = new MigrationConfiguration();
            var model = Activator.CreateInstance<TViewModel>();
            if (model is GeneralMigrationModel)
            {
                // Replacements are sorted by name, and a null list stays null through the ?.
                // operator.
                migrationConfiguration.ResultReplacements = migrationConfiguration.ResultReplacements?.OrderBy(e => e.Name).ToList();
                migrationConfiguration.ProxyPassword = PasswordPlaceholder;
            }
            else if (model is ImapExportModel)
            {
                migrationConfiguration.ImapTestPassword = PasswordPlaceholder;
            }
            else if (model is OracleCommunicationsExportModel)
            {
                migrationConfiguration.OracleCommunicationsTestPassword = PasswordPlaceholder;
            }

            // Each branch sets only the fields its model type uses, and a model of any other type
            // gets the plain defaults.
            return GetSettingsModel<TViewModel, TAdvancedViewModel, TDomain, TAdvancedDomain>(migrationConfiguration);
        }


        [HttpPost]
        [AuthorizeAction(AccessLevel.NotAudited)]
        [AuditAction("Audit_Saving_Configuration_Action")]
        public virtual NotificationActionResult Post([FromBody] TViewModel model)
        {
            // An invalid model state returns the invalid-model response, and nothing is saved.
            if (!ModelState.IsValid)
            {
                return BuildModelInvalidResponse();
            }


            // The success message uses whatever UpdateSuccessMessageResourceKey holds at save
            // time.
            return this.SaveSettings<TViewModel, TAdvancedViewModel, TDomain, TAdvancedDomain>(model, UpdateSuccessMessageResourceKey);
        }

        public virtual void ValidateConfiguration()
        {
            ValidateConfiguration<TViewModel, TDomain, TAdvancedViewModel, TAdvancedDomain>();
        }

        protected string UpdateProjectFile(string relativePath, string configurationProperty)
        {
            // Returns the result of UpdateConfigurationFile for the given relative path and
            // configuration property.
            return Dependencies.ConfigurationFileManager.UpdateConfigurationFile(relativePath, configurationProperty,
               false);
        }
        protected ParsedJsonFileParams UpdateProjectFileJson(string relativePath, string configurationProperty)
        {
            // As the connections' UpdatePlatformConnectionFileJson: read what the uploaded key file
            // holds, then store it as the configuration's file.
            var parsed = Dependencies.PlatformConnectionFilesManager.GetParsedJsonFileDataParams(relativePath);
            Dependencies.ConfigurationFileManager.UpdateConfigurationFile(relativePath, configurationProperty, false);
            return parsed;
        }
    }
}
