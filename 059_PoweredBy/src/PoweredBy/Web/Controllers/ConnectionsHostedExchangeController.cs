/*
 * Saves Hosted Exchange connection records through StandardConnectionsController, overriding only
 * Post and taking every other action from the base. Post first makes BaseDomainName match
 * DomainName and then hands the model to the base save.
 */
using NLog;
using PoweredBy.Domain.Common;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Common;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using System;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsHostedExchangeController : StandardConnectionsController<ConnectionDetailsHostedExchangeModel>
    {
        public ConnectionsHostedExchangeController(ICommonWebDependencies dependencies)
            : base(dependencies)
        {

        }

        private static readonly ILogger _logger = LogManager.GetLogger(nameof(ConnectionsHostedExchangeController));

        /// <summary>
        /// Adds a connection method
        /// </summary>
        /// <param name="model">connection details</param>
        /// <returns>errors</returns>
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Post_Connection_Action", "HostedExchange")]
        public override NotificationActionResult<int> Post(ConnectionDetailsHostedExchangeModel model)
        {
            try
            {
                // BaseDomainName ends equal to DomainName, replaced when empty or when the
                // case-sensitive comparison finds a difference.
                if (string.IsNullOrEmpty(model.BaseDomainName) || !model.BaseDomainName.Equals(model.DomainName))
                {
                    model.BaseDomainName = model.DomainName;
                }
            }
            catch (Exception ex)
            {
                // If this step throws, the error is logged and audited, a generic server error is
                // returned, and no save is attempted.
                _logger.Error(ex);
                _dependencies.AuditManager.AuditError(AuditMessage.Create(AuditMessages.UnknownError, "HostedExchangeConnection"), ex, null);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            // The save is called after the try block, so an exception thrown by base.Post is not
            // handled by the catch above.
            return base.Post(model);
        }
    }
}
