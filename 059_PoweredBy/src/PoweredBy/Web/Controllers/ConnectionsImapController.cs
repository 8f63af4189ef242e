/*
 * Serves and saves IMAP connection records through StandardConnectionsController. Get marks an
 * unsaved record that was requested as Export with Platform 18. Post derives a missing
 * BaseDomainName from the domain part of the admin name, or falls back to a fixed value. It then
 * fills Platform for Export when it is 0 and saves through the base.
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
    public class ConnectionsImapController : StandardConnectionsController<ConnectionDetailsImapModel>
    {
        public ConnectionsImapController(ICommonWebDependencies dependencies)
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
        [AuditAction("Audit_Get_Connection_Action", "Imap")]
        public override ActionResult<ConnectionDetailsImapModel> Get(int id = 0, PlatformConnectionType platformConnectionType = PlatformConnectionType.Export)
        {
            var result = base.Get(id, platformConnectionType);
            // Only new records requested as Export get these defaults; a new record of any other
            // type keeps what the base returned.
            if (result.Value.Id == 0 && platformConnectionType == PlatformConnectionType.Export)
            {
                result.Value.ConnectionType = PlatformConnectionType.Export;
                result.Value.Platform = 18;
            }

            return result;
        }

        /// <summary>
        /// Adds a connection method
        /// </summary>
        /// <param name="model">connection details</param>
        /// <returns>errors</returns>
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Post_Connection_Action", "Imap")]
        public override NotificationActionResult<int> Post(ConnectionDetailsImapModel model)
        {
            try
            {
                // The derivation runs only when BaseDomainName is empty, so a value sent by the
                // client is always kept.
                if (string.IsNullOrEmpty(model.BaseDomainName) && !string.IsNullOrEmpty(model.AdminName) &&
                    model.AdminName.Contains("@"))
                {
                    model.BaseDomainName = model.AdminName.Split('@')?[1];
                }
                else if (string.IsNullOrEmpty(model.BaseDomainName))
                {
                    // An empty BaseDomainName that cannot be taken from the admin name is set to
                    // "unknown.com".
                    model.BaseDomainName = "unknown.com";
                }

                // Platform 18 is filled only for Export with Platform still 0; other types and
                // nonzero values are kept.
                if (model.ConnectionType == PlatformConnectionType.Export && model.Platform == 0)
                {
                    model.Platform = 18;
                }
            }
            catch (Exception ex)
            {
                // Failures in these defaults are logged and audited, and a generic error is
                // returned without saving; base.Post runs outside the try block.
                _logger.Error(ex);
                _dependencies.AuditManager.AuditError(AuditMessage.Create(AuditMessages.UnknownError, "ImapConnection"), ex, null);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return base.Post(model);
        }
    }
}
