/*
 * Generic base for connection controllers, each working on one platform connection view model
 * type. Reads wrap the base GetModel overloads in a successful ActionResult, either by connection
 * id and type or from a given PlatformConnectionEntry. Post checks the model state and saves
 * through SaveConnection. Protected helpers pass uploaded connection files to the platform
 * connection file manager and look up which configuration property a view model property maps to.
 */
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using NLog;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.ConfigurationModels.Domain;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Newtonsoft.Json;
using mireza.Common.Extensions;


namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// TViewModel must derive from ConnectionsDetailsBase, matching the constraint on
    /// GetConnectionModel that every read here passes it to.
    /// </summary>
    public class StandardConnectionsController<TViewModel> : BaseConnectionsApiController 
        where TViewModel : ConnectionsDetailsBase
    {
        protected const string PasswordPlaceholder = "ad47\u00A0612a2a";

        // The connection read in the ActionResult form the actions return: GetModel of the base with
        // a success status.
        private ActionResult<TVm> GetConnectionModel<TVm>(int id = default, PlatformConnectionType platformConnectionType = default) where TVm : ConnectionsDetailsBase
            => new ActionResult<TVm> { Value = GetModel<TVm>(id, platformConnectionType), Status = new Status(true) };

        /// <summary>
        /// Builds the model from a given entry instead of looking one up; GetDefault passes a new
        /// empty entry here.
        /// </summary>
        private ActionResult<TVm> GetConnectionModel<TVm>(PlatformConnectionEntry connection)
            => new ActionResult<TVm> { Value = GetModel<TVm>(connection), Status = new Status(true) };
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
            // Calls Get with no arguments, so id 0 and the default connection type are used even
            // if an override declares other defaults. C# takes default arguments from the method
            // declaration seen at the call site, not from the override.
            return this.Get().Value;
        }

        [AuthorizeAction(AccessLevel.NotAudited)]
        public TViewModel GetSummaryModel()
        {
            // Reads with id 0 and the default connection type directly, without going through Get
            // or its overrides.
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
            // A freshly constructed entry, so the returned model shows the defaults of
            // PlatformConnectionEntry.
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
                // Only the Status of the invalid-model response is passed on, with Value left at
                // 0, and nothing is saved.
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
            // Delegates to the platform connection file manager for the given connection id and
            // property name and returns its result.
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

        protected string ReadConfigSettingFileProperty(PropertyInfo propertyInfo, PlatformConnectionType platformConnectionType)
        {
            // Takes the first ConnectionConfigMapAttribute on the property whose
            // PlatformConnectionType includes the requested one, so an attribute declared with two
            // flags matches a request for either flag. HasFlag with a zero value is true for any
            // flags, so the default connection type matches the first attribute.
            var connectionConfigMapAttribute =
                propertyInfo.GetCustomAttributes(typeof(ConnectionConfigMapAttribute))
                    ?.FirstOrDefault(e => ((ConnectionConfigMapAttribute)e).PlatformConnectionType.HasFlag(platformConnectionType)) as ConnectionConfigMapAttribute;
                // Null when no attribute on the property matches.
                return connectionConfigMapAttribute?.PropertyName;
        }
    }
}
