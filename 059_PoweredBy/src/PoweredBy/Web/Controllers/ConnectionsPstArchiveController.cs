/*
 * Adds PST archive defaults around the shared connection controller. Get takes the model the base
 * controller builds. When that model's Id is 0, Get sets the PST import platform and the Admin
 * connection type. For a request with id 0 it also fills missing special folder names from the
 * default PST list. Post fills a missing base domain name and, for Admin connections, a platform,
 * then hands the model to the base Post.
 */
using NLog;
using PoweredBy.Common;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Web.Common;
using PoweredBy.Web.Models.Notifications;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using PoweredBy.Domain.Localization;
using System;
using PoweredBy.Web.Helpers;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsPstArchiveController : StandardConnectionsController<ConnectionDetailsPstArchiveModel>
    {
        public ConnectionsPstArchiveController(ICommonWebDependencies dependencies) : base(dependencies) { }

        // Domain name of a PST archive connection that was given none.
        private const string PST_BASE_DOMAIN_NAME = "PST";

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Get_Connection_Action", "PSTArchive")]
        public override ActionResult<ConnectionDetailsPstArchiveModel> Get(int id = 0, PlatformConnectionType platformConnectionType = default)
        {
            ActionResult<ConnectionDetailsPstArchiveModel> connectionResult = base.Get(id, platformConnectionType);
            if (connectionResult.Value.Id == 0)
            {
                connectionResult.Value.Platform = (int)mireza.Migration.Core.MigrationPlatformImport.PST;
                connectionResult.Value.ConnectionType = PlatformConnectionType.Admin;
            }
            // Tests the requested id, not the model's Id, and replaces only null, so a list that
            // is already set, even an empty one, is kept.
            if (id == 0 && connectionResult.Value.PstSpecialFolderNames == null)
            {
                connectionResult.Value.PstSpecialFolderNames = DefaultFolders.GetSpecialFolderNames(DefaultFolders.DEFAULT_PST_FOLDERS_LIST);
            }
            return connectionResult;
        }

        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Post_Connection_Action", "PSTArchive")]
        public override NotificationActionResult<int> Post(ConnectionDetailsPstArchiveModel model)
        {
            try
            {
                // Null and empty both count as missing, so a model posted with an empty name is
                // saved under the PST name.
                if (string.IsNullOrEmpty(model.BaseDomainName))
                {
                    model.BaseDomainName = PST_BASE_DOMAIN_NAME;
                }

                // A nonzero posted platform is kept, and so is the platform of a non-Admin
                // connection.
                if (model.ConnectionType == PlatformConnectionType.Admin &&
                    model.Platform == 0)
                {
                    model.Platform = (int)mireza.Migration.Core.MigrationPlatformImport.PST;
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
                _dependencies.AuditManager.AuditError(AuditMessage.Create("Audit_Error_Saving_Connection_Type", PST_BASE_DOMAIN_NAME), exc);
                // Returning here skips base.Post, so nothing is saved when filling the defaults
                // throws.
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            return base.Post(model);
        }
    }
}
