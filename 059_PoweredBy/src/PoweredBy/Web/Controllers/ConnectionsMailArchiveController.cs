/*
 * Serves and saves mail archive connection records through StandardConnectionsController. Get
 * turns any unsaved record into an Export connection with Platform 23 and supplies default special
 * folder names for a new request. Post sets a fixed BaseDomainName, fills Platform for Export when
 * it is 0, and saves through the base.
 */
using NLog;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using System;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using PoweredBy.Web.Common;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsMailArchiveController : StandardConnectionsController<ConnectionDetailsMailArchiveModel>
    {
        public ConnectionsMailArchiveController(ICommonWebDependencies dependencies)
            : base(dependencies)
        {

        }

        private static readonly ILogger _logger = LogManager.GetLogger(nameof(ConnectionsImapController));
        /// <summary>
        /// Gets a connection method
        /// </summary>
        /// <param name="id">unique identifier</param>
        /// <param name="platformConnectionType">whether it is import or export</param>
        /// <returns>connection details</returns>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Get_Connection_Action", "MailArchive")]
        public override ActionResult<ConnectionDetailsMailArchiveModel> Get(int id = 0, PlatformConnectionType platformConnectionType = PlatformConnectionType.Export)
        {
            var result = base.Get(id, platformConnectionType);
            // Any unsaved record becomes Export with Platform 23, whatever type was requested.
            if (result.Value.Id == 0)
            {
                result.Value.Platform = 23;
                result.Value.ConnectionType = PlatformConnectionType.Export;
            }

            // This default depends on the id argument rather than the loaded record's Id, and it
            // fills SpecialFolderNames only when the base left it null, so an empty list is kept.
            if (id == 0 && result.Value.SpecialFolderNames == null)
            {
                result.Value.SpecialFolderNames = DefaultFolders.GetSpecialFolderNames(DefaultFolders.DEFAULT_MAIL_ARCHIVE_FOLDERS_LIST);
            }

            return result;
        }

        /// <summary>
        /// Adds a connection method
        /// </summary>
        /// <param name="model">connection details</param>
        /// <returns>errors</returns>
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Post_Connection_Action", "MailArchive")]
        public override NotificationActionResult<int> Post(ConnectionDetailsMailArchiveModel model)
        {
            try
            {
                // Overwritten with a fixed value on every save, replacing anything the client
                // sent.
                model.BaseDomainName = "unknown.com";

                // Platform 23 is filled only for Export with Platform still 0; other types and
                // nonzero values are kept.
                if (model.ConnectionType == PlatformConnectionType.Export && model.Platform == 0)
                {
                    model.Platform = 23;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                _dependencies.AuditManager.AuditError(AuditMessage.Create(AuditMessages.UnknownError, "ImapConnection"), ex, null);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            // The save runs after the try block, so only the field defaults above are covered by
            // the error handler.
            return base.Post(model);
        }
    }
}
