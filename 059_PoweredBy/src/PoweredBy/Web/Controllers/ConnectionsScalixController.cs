/*
 * Adds Scalix defaults around the shared connection controller. Get marks a model with Id 0 as an
 * Admin connection on the Scalix export platform. Post takes a missing base domain name from the
 * user name, or else uses the fixed Scalix name, and sets the platform when it is 0. It then hands
 * the model to the base Post. An exception while filling these is logged, audited and returned as
 * a server error without saving.
 */
using System;
using NLog;
using PoweredBy.Common;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Web.Models.Notifications;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsScalixController : StandardConnectionsController<ConnectionDetailsScalixModel>
    {
        public ConnectionsScalixController(ICommonWebDependencies dependencies) : base(dependencies) { }

        private const string EMAIL_DOMAIN_SEPARATOR = "@";
        // Domain name of a Scalix connection whose user name carries no domain.
        private const string SCALIX_DEFAULT_HOST = "Scalix";

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Get_Connection_Action", "Scalix")]
        public override ActionResult<ConnectionDetailsScalixModel> Get(int id = 0, PlatformConnectionType platformConnectionType = default)
        {
            ActionResult<ConnectionDetailsScalixModel> connectionResult = base.Get(id, platformConnectionType);
            if (connectionResult.Value.Id == 0)
            {
                connectionResult.Value.ConnectionType = PlatformConnectionType.Admin;
                connectionResult.Value.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.Scalix;
            }
            return connectionResult;
        }

        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Post_Connection_Action", "Scalix")]
        public override NotificationActionResult<int> Post(ConnectionDetailsScalixModel model)
        {
            try
            {
                if (string.IsNullOrEmpty(model.BaseDomainName) &&
                    !string.IsNullOrEmpty(model.Username) &&
                    model.Username.Contains(EMAIL_DOMAIN_SEPARATOR))
                {
                    // The split yields the text between the first and second '@': a@b@c gives b,
                    // and a trailing '@' gives an empty string, which is stored as is.
                    model.BaseDomainName = model.Username.Split('@')?[1];
                }
                else if (string.IsNullOrEmpty(model.BaseDomainName))
                {
                    // Reached when the name is missing and the user name is empty or has no '@'.
                    model.BaseDomainName = SCALIX_DEFAULT_HOST;
                }

                // This default applies to every connection type, unlike the Admin-only checks in
                // the PST and Zimbra controllers.
                if (model.Platform == 0)
                    model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.Scalix;
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
                _dependencies.AuditManager.AuditError(AuditMessage.Create("Audit_Error_Saving_Connection_Type", SCALIX_DEFAULT_HOST), exc);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            return base.Post(model);
        }
    }
}
