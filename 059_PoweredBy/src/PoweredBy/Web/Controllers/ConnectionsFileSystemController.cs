/*
 * Handles file-system connections through the shared connection controller and treats every new
 * one as a source. Get gives a new connection the file-system export platform and the Source type.
 * Post clears BaseDomainName and fills in a default platform, then calls the base Post. If that
 * preparation throws, the error is logged and audited and a server error response is returned
 * instead.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using System;
using System.Web.Http;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsFileSystemController : StandardConnectionsController<ConnectionDetailsFileSystemModel>
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(ConnectionsFileSystemController));

        public ConnectionsFileSystemController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.User)]
        [AuditAction("Audit_Get_Connection_Action", "FileSystem")]
        public override ActionResult<ConnectionDetailsFileSystemModel> Get(int id = 0, PlatformConnectionType platformConnectionType = PlatformConnectionType.Source)
        {
            var requestResult = base.Get(id, platformConnectionType);

            // For an Id of 0 the platform and Source type are set whatever platformConnectionType
            // was requested.
            if (requestResult.Value.Id == 0)
            {
                requestResult.Value.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.FileSystem;
                requestResult.Value.ConnectionType = PlatformConnectionType.Source;
            }

            return requestResult;
        }

        [AuthorizeAction(AccessLevel.User)]
        [AuditAction("Audit_Post_Connection_Action", "FileSystem")]
        public override NotificationActionResult<int> Post(ConnectionDetailsFileSystemModel model)
        {
            try
            {
                // Cleared on every save, whatever value the client sent.
                model.BaseDomainName = string.Empty;

                // A non-zero Platform is kept as sent, and connection types other than Source get
                // no default here.
                if (model.ConnectionType == PlatformConnectionType.Source && model.Platform == 0)
                {
                    model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.FileSystem;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                _dependencies.AuditManager.AuditError(AuditMessage.Create(AuditMessageConstants.PostConnectionAction, AuditKeyTypeConstants.Connection), ex);

                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            // Exceptions thrown by the base Post are not caught here.
            return base.Post(model);
        }
    }
}
