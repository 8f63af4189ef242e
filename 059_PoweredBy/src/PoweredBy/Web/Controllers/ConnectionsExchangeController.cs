/*
 * Prepares Exchange connection details around the shared connection controller. Get fills in the
 * connection type for a connection that has not been saved yet. Post makes BaseDomainName match
 * the domain name and maps the chosen Exchange version to a platform value, then hands the model
 * to the base Post. Source connections use the export enumeration and destination connections use
 * the import one. If preparing the model throws, the error is logged and audited, a server error
 * response is returned, and the base Post is skipped.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Common;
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
    public class ConnectionsExchangeController : StandardConnectionsController<ConnectionDetailsExchangeModel>
    {
        /// <summary>
        /// Static, so every instance of this controller shares one logger; only the catch block in
        /// Post writes to it.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(nameof(ConnectionsExchangeController));

        public ConnectionsExchangeController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.User)]
        [AuditAction("Audit_Get_Connection_Action", "Exchange")]
        public override ActionResult<ConnectionDetailsExchangeModel> Get(int id = 0, PlatformConnectionType platformConnectionType = PlatformConnectionType.Source)
        {
            var result = base.Get(id, platformConnectionType);

            // An Id of 0 marks a connection with no saved record, and only then is the type taken
            // from the request; any requested value other than Source becomes Destination.
            if (result.Value.Id == 0)
            {
                if (platformConnectionType == PlatformConnectionType.Source)
                {
                    result.Value.ConnectionType = PlatformConnectionType.Source;
                }
                else
                {
                    result.Value.ConnectionType = PlatformConnectionType.Destination;
                }
            }

            return result;
        }

        [AuthorizeAction(AccessLevel.User)]
        [AuditAction("Audit_Post_Connection_Action", "Exchange")]
        public override NotificationActionResult<int> Post(ConnectionDetailsExchangeModel model)
        {
            try
            {
                // After this step BaseDomainName always equals DomainName: BaseDomainName "a" with
                // DomainName "b" becomes "b", and an empty BaseDomainName is filled too.
                if (string.IsNullOrEmpty(model.BaseDomainName) || !model.BaseDomainName.Equals(model.DomainName))
                {
                    model.BaseDomainName = model.DomainName;
                }

                // Set the Platform value
                if (model.ConnectionType == PlatformConnectionType.Source)
                {
                    // The version overwrites any Platform already on the model; a version outside
                    // these four cases leaves Platform unchanged.
                    switch (model.SelectedExchangeVersion)
                    {
                        case ExchangeVersion.MicrosoftExchange2007:
                            model.Platform = (int)MigrationPlatformExport.Exchange2007;
                            break;
                        case ExchangeVersion.MicrosoftExchange2010:
                            model.Platform = (int)MigrationPlatformExport.Exchange2010;
                            break;
                        case ExchangeVersion.MicrosoftExchange2013:
                            model.Platform = (int)MigrationPlatformExport.Exchange2013;
                            break;
                        case ExchangeVersion.MicrosoftExchange2016:
                            model.Platform = (int)MigrationPlatformExport.Exchange2016;
                            break;
                    }
                }
                else if (model.ConnectionType == PlatformConnectionType.Destination)
                {
                    // The same versions are mapped to the import enumeration for a destination; a
                    // connection type that is neither Source nor Destination gets no platform from
                    // this method.
                    switch (model.SelectedExchangeVersion)
                    {
                        case ExchangeVersion.MicrosoftExchange2007:
                            model.Platform = (int)MigrationPlatformImport.Exchange2007;
                            break;
                        case ExchangeVersion.MicrosoftExchange2010:
                            model.Platform = (int)MigrationPlatformImport.Exchange2010;
                            break;
                        case ExchangeVersion.MicrosoftExchange2013:
                            model.Platform = (int)MigrationPlatformImport.Exchange2013;
                            break;
                        case ExchangeVersion.MicrosoftExchange2016:
                            model.Platform = (int)MigrationPlatformImport.Exchange2016;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only failures in the preparation above reach this block; the response is built
                // from the server error title and message keys.
                logger.Error(ex);
                _dependencies.AuditManager.AuditError(AuditMessage.Create(AuditMessageConstants.PostConnectionAction, AuditKeyTypeConstants.Connection), ex);

                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            // This call is outside the try block, so exceptions thrown by the base Post are not
            // caught by this method.
            return base.Post(model);
        }
    }
}
