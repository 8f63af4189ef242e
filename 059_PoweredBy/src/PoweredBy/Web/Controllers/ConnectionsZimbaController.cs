/*
 * Adds Zimbra defaults around the shared connection controller. Get fills in the Zimbra export
 * platform and the Admin type only for a model with Id 0 that was requested as Admin. Post copies
 * the Domain value into the base domain name and sets the platform for Admin connections still at
 * 0, then hands the model to the base Post. An exception while doing so is logged, audited and
 * returned as a server error without saving.
 */
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Web.Models.Notifications;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Common;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;
using System;
using PoweredBy.Domain.Common;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsZimbaController : StandardConnectionsController<ConnectionDetailsZimbaModel>
    {
        public ConnectionsZimbaController(ICommonWebDependencies dependencies) : base(dependencies) { }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Get_Connection_Action", "Zimbra")]
        public override ActionResult<ConnectionDetailsZimbaModel> Get(int id = 0, PlatformConnectionType platformConnectionType = default)
        {
            var connectionResult = base.Get(id, platformConnectionType);
            // Unlike the other connection controllers, this also depends on the requested
            // connection type, so a new model requested with another type is returned as the base
            // built it.
            if (connectionResult.Value.Id == 0 && platformConnectionType == PlatformConnectionType.Admin)
            {
                connectionResult.Value.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.Zimbra;
                connectionResult.Value.ConnectionType = PlatformConnectionType.Admin;
            }
            return connectionResult;
        }
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Post_Connection_Action", "Zimbra")]
        public override NotificationActionResult<int> Post(ConnectionDetailsZimbaModel model)
        {
            try
            {
                #region Check Model Domain
                // The net effect is that BaseDomainName always ends up equal to Domain, and is
                // null when Domain is null.
                if (string.IsNullOrEmpty(model.BaseDomainName) ||
                    !model.BaseDomainName.Equals(model.Domain))
                {
                    model.BaseDomainName = model.Domain;
                }
                #endregion

                #region ConnectionType Zimbra
                if (model.ConnectionType == PlatformConnectionType.Admin &&
                    model.Platform == 0)
                {
                    model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.Zimbra;
                }
                #endregion
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
                _dependencies.AuditManager.AuditError(AuditMessage.Create("Audit_Error_Saving_Connection_Type", "Zimbra"), exc);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            return base.Post(model);
        }
    }
}
