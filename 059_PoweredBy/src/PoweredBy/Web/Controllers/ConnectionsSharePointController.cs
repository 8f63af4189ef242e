/*
 * Adds SharePoint defaults around the shared connection controller. Get sets the Admin connection
 * type on a model with Id 0 and leaves its platform as the base built it. Post makes the base
 * domain name equal to the on-premise domain name. For Admin connections it also picks the export
 * platform from the selected SharePoint version, overwriting any posted platform, before handing
 * the model to the base Post. An exception while doing so is logged, audited and returned as a
 * server error without saving.
 */
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Web.Models.Notifications;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Common;
using PoweredBy.Domain.Common;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;
using System;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsSharePointController : StandardConnectionsController<ConnectionDetailsSharePointModel>
    {
        public ConnectionsSharePointController(ICommonWebDependencies dependencies) : base(dependencies) { }

        // Name the audit entries give a SharePoint connection.
        private const string DEFAULT_SP_HOST = "SharePoint";

        private static readonly Logger s_logger = LogManager.GetCurrentClassLogger();
        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Get_Connection_Action", "Sharepoint")]
        public override ActionResult<ConnectionDetailsSharePointModel> Get(int id = 0, PlatformConnectionType platformConnectionType = default)
        {
            var connectionResult = base.Get(id, platformConnectionType);
            if (connectionResult.Value.Id == 0)
            {
                connectionResult.Value.ConnectionType = PlatformConnectionType.Admin;
            }
            return connectionResult;
        }

        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Post_Connection_Action", "Sharepoint")]
        public override NotificationActionResult<int> Post(ConnectionDetailsSharePointModel model)
        {
            try
            {
                #region Check Model Domain
                // Whatever the client sent, BaseDomainName ends up equal to
                // SharePointOnPremiseDomainName. It is overwritten when empty or different and
                // left alone when already equal, so it becomes null when that property is null.
                if (string.IsNullOrEmpty(model.BaseDomainName) ||
                    !model.BaseDomainName.Equals(model.SharePointOnPremiseDomainName))
                {
                    model.BaseDomainName = model.SharePointOnPremiseDomainName;
                }
                #endregion

                #region ConnectionType SharePoint
                if (model.ConnectionType == PlatformConnectionType.Admin)
                {
                    // Both enums are cast to int, so this compares their numeric values; every
                    // other selection, including an unset one, maps to the general SharePoint
                    // platform.
                    if ((int)model.SelectedSharePointVersion == (int)PoweredBy.Web.Common.SharePointVersion.SharePoint2010) // 2010 is in the portal's older list only
                    {
                        model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.SharePoint2010;
                    }
                    else
                    {
                        model.Platform = (int)mireza.Migration.Core.MigrationPlatformExport.SharePoint;
                    }
                }

                #endregion
            }
            catch (Exception exc)
            {
                s_logger.Error(exc);
                _dependencies.AuditManager.AuditError(AuditMessage.Create("Audit_Error_Saving_Connection_Type", DEFAULT_SP_HOST), exc);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            return base.Post(model);
        }
    }
}
