/*
 * Exposes the Lotus Notes connection as an API endpoint on top of the generic connection
 * controller. Get returns the stored connection with its ID file path cut down to a bare file
 * name, and pre-fills platform and direction when there is no stored record. Post fills in a
 * missing base domain and platform, saves through the base controller, then stores the ID file
 * against the new connection's ID. Post errors are logged and audited and come back as a generic
 * server error.
 */
using NLog;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using System.IO;
using System.Web.Http;
using Xliffy.Resources.PoweredBy.Web.Controllers;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsLotusNotesController : StandardConnectionsController<ConnectionDetailsLotusNotesModel>
    {
        public ConnectionsLotusNotesController(ICommonWebDependencies dependencies) : base(dependencies) { }
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        [HttpGet]
        [AllowAnonymous]
        [AuditAction("Audit_Get_Connection_Action", new object[] { "LotusNotes" })]
        public override MelveVia.Grpc.Common.Models.ActionResult<ConnectionDetailsLotusNotesModel> Get(int id = 0, mireza.Migration.Core.PlatformConnectionType platformConnectionType = mireza.Migration.Core.PlatformConnectionType.Import)
        {

            // The base controller loads the connection for the given id and direction; the code
            // below only adjusts the returned model.
            var result = base.Get(id, platformConnectionType);
            if (!string.IsNullOrEmpty(result.Value.IdFile))
            {
                result.Value.IdFile = System.IO.Path.GetFileName(result.Value.IdFile);
            }
            // An Id of 0 means no stored connection was loaded, so the empty model gets the Lotus
            // Notes platform and the Import direction as defaults.
            if (result.Value.Id == 0)
            {
                result.Value.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.LotusNotes;
                result.Value.ConnectionType = mireza.Migration.Core.PlatformConnectionType.Import;
            }

            return result;
        }

   
        [AllowAnonymous]
        [AuditAction("Audit_Post_Connection_Action", new object[] { "LotusNotes" })]
        public override NotificationActionResult<int> Post(ConnectionDetailsLotusNotesModel model)
        {
            NotificationActionResult<int> response;
            try
            {
                if (string.IsNullOrEmpty(model.BaseDomainName) && !string.IsNullOrEmpty(model.LotusWindowsUserName) && model.LotusWindowsUserName.Contains("@"))
                {
                    model.BaseDomainName = model.LotusWindowsUserName.Split('@')?[1];
                } else if (string.IsNullOrEmpty(model.BaseDomainName))
                {
                    // With neither a base domain nor an "@" user name, a fixed default domain is
                    // stored.
                    model.BaseDomainName = "customer.example";
                }
                // An Import connection with no platform chosen (0) is assigned Lotus Notes.
                if (model.ConnectionType == mireza.Migration.Core.PlatformConnectionType.Import && model.Platform == 0)
                {
                    model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.LotusNotes;
                }
                // The base Post saves the connection and returns its ID in Value; the file step
                // below runs only when that save succeeded.
                response = base.Post(model);
                if (response != null && response.Success)
                {
                    string file = model.IdFile;
                    model.Id = response.Value;
                    // The IdFile property's metadata is passed along so the config file name for
                    // this connection type can be read from it.
                    var fileProp = model.GetType().GetProperty("IdFile");
                    string configFileName = ReadConfigSettingFileProperty(fileProp, model.ConnectionType);
                    UpdatePlatformConnectionFile(file, model.Id, configFileName);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception, including one from the file update after a successful save, is
                // logged, audited and turned into a generic error response.
                Logger.Error(ex);
                _dependencies.AuditManager.AuditError(PoweredBy.Domain.Localization.AuditMessage.Create(loc_ApplicationServerMessageKeys.Audit_ConnectionSettingsLoadFailed, new object[] { "LotusNotes" }), ex);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return response;
        }
    }
}
