using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using NLog;
using ObbeNo.Common;
using ObbeNo.Common.Models;
using ObbeNo.Domain;
using ObbeNo.Domain.Configs.Imap;
using ObbeNo.Domain.Category;
using ObbeNo.Domain.ConfigurationModels;
using ObbeNo.DataAccess.Repositories;
using ObbeNo.Domain.Migration;
using ObbeNo.Domain.Models.DataLoad;
using ObbeNo.Domain.Security;
using ObbeNo.Data.Import.Reader;
using ObbeNo.DataAccess.Models;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Web.FileManagement;
using ObbeNo.Web.FileManagement.Interfaces;
using ObbeNo.Web.Helpers;
using ObbeNo.Web.Models.Notifications;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Processing.LiveMigration;
using MelveVia.Migrate.Processing.AdUserGroupCreation;
using MelveVia.Migrate.UI.Console.Helpers;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.Configs;
using ObbeNo.Domain.Configs.File;
using ObbeNo.Domain.ConfigurationModels.Domain;
using ObbeNo.Web.Hubs;
using ObbeNo.Web.Models.Dto;
using ObbeNo.Web.Models.Operational;
using ObbeNo.Web.Security;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using MelveVia.Migrate.Migration.Core.Configuration.Export.Google;
using MelveVia.Migrate.Migration.Core.Configuration;
using MelveVia.Migrate.Migration.Core.Configuration.Export.Live;
using MelveVia.Migrate.Migration.Core.Configuration.GeneralMigration;
using MelveVia.Migrate.Migration.Core.Configuration.Imap;
using MelveVia.Migrate.Migration.Core.Configuration.OracleCommunications;
using MelveVia.Migrate.Migration.Core.Validation.Configuration;
using MelveVia.Migrate.Processing.SharePoint;
using MelveVia.Migrate.UI.Console.Processing;
using Newtonsoft.Json;
using MelveVia.Migrate.Common.Extensions;
using ObbeNo.Domain.ConfigurationModels.RoleBased;


namespace ObbeNo.Web.Controllers
{
    /// <summary>
    /// Generic base for per-platform connection details, identified by connection id and connection
    /// type.
    /// </summary>
    public class StandardConnectionsController<TViewModel> : BaseConnectionsApiController 
        where TViewModel : ConnectionsDetailsBase
    {
        /// <summary>
        /// This must match the placeholder used by the config controller, including its
        /// non-breaking space.
        /// </summary>
        protected const string PasswordPlaceholder = "ad47\u00A0612a2a";
        private static readonly Logger logger = LogManager.GetLogger(nameof(StandardConnectionsController<TViewModel>));

        protected string UpdateSuccessMessageResourceKey { get; set; }
        protected string UpdateAdvancedSuccessMessageResourceKey { get; set; }

        public StandardConnectionsController(
             ICommonWebDependencies dependencies) : base(dependencies)
        {
            UpdateSuccessMessageResourceKey = "STR_OptionsWereSavedMsg";
            UpdateAdvancedSuccessMessageResourceKey = "STR_OptionsWereSavedMsg";
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.NotAudited)]
        public virtual TViewModel GetModel()
        {
            return this.Get().Value;
        }

        [AuthorizeAction(AccessLevel.NotAudited)]
        public TViewModel GetSummaryModel()
        {
            return GetConnectionModel<TViewModel>().Value;
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.NotAudited)]
        public virtual ActionResult<TViewModel> Get(int id = default, PlatformConnectionType platformConnectionType = default)
        {
            return GetConnectionModel<TViewModel>(id, platformConnectionType);
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.NotAudited)]
        public virtual ActionResult<TViewModel> GetDefault()
        {
            // Defaults come from a new, empty connection entry.
            var connectionEntry = new PlatformConnectionEntry();
            return GetConnectionModel<TViewModel>(connectionEntry);
        }


        [HttpPost]
        [AuthorizeAction(AccessLevel.NotAudited)]
        [AuditAction("Audit_Saving_Configuration_Action")]
        public virtual NotificationActionResult<int> Post([FromBody] TViewModel model)
        {
            if (!ModelState.IsValid)
            {
                // The status is copied into an int-typed result because this action's return type
                // differs from the base invalid response.
                var invalidResponse = BuildModelInvalidResponse();
                return new NotificationActionResult<int> { Status = invalidResponse.Status };
            }

            return SaveConnection<TViewModel>(model);
        }

        public virtual void ValidateConnection()
        {
            ValidateConnection<TViewModel>();
        }

        protected string UpdatePlatformConnectionFile(string relativePath, int connectionId,
            string configPropertyName)
        {
            return Dependencies.PlatformConnectionFilesManager.UpdatePlatformConnectionFile(relativePath,
                connectionId, configPropertyName, false);
        }

        protected ParsedJsonFileParams UpdatePlatformConnectionFileJson(string relativePath, int connectionId,
            string configPropertyName)
        {
            return Dependencies.PlatformConnectionFilesManager.UpdatePlatformConnectionFileJson(relativePath,
                connectionId, configPropertyName, false);
        }
        protected ParsedJsonFileParams GetParsedJsonFileDataParams(string relativePath)
        {
            return Dependencies.PlatformConnectionFilesManager.GetParsedJsonFileDataParams(relativePath);
        }

        /// <summary>
        /// Returns the mapped property name from the first ConnectionConfigMap attribute whose
        /// flags include the requested type, or null if none matches.
        /// </summary>
        protected string ReadConfigSettingFileProperty(PropertyInfo propertyInfo, PlatformConnectionType platformConnectionType)
        {
            var connectionConfigMapAttribute =
                propertyInfo.GetCustomAttributes(typeof(ConnectionConfigMapAttribute))
                    ?.FirstOrDefault(e => ((ConnectionConfigMapAttribute)e).PlatformConnectionType.HasFlag(platformConnectionType)) as ConnectionConfigMapAttribute;
                return connectionConfigMapAttribute?.PropertyName;
        }
    }
}
