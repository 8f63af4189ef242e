/*
 * Serves Office connection details for the Azure AD variant on top of the generic connections
 * controller base. Post fills a missing base domain and saves through the base. Only when the save
 * succeeds and a certificate path was given does it pass that path to the base's file handling
 * under the saved id. Any exception in Post becomes a server error response.
 */
using NLog;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Web.Helpers;
using System;
using System.Reflection;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Models.Notifications;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsOfficeAzureAdController : StandardConnectionsController<ConnectionDetailsOfficeModel>
    {
        public ConnectionsOfficeAzureAdController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        private static readonly Logger Logger = LogManager.GetLogger("Web.ConnectionsOfficeAzureAd");

        [HttpGet]
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Get_Connection_Action", "Office")]
        public override ActionResult<ConnectionDetailsOfficeModel> Get(int id = 0, PlatformConnectionType platformConnectionType = PlatformConnectionType.Source)
        {
            return base.Get(id, platformConnectionType);
        }

        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Post_Connection_Action", "Office")]
        public override NotificationActionResult<int> Post(ConnectionDetailsOfficeModel model)
        {
            try
            {
                // A base domain the client sent is kept and only an empty one is filled, e.g.
                // DomainName "a.com" with no base domain saves "a.com" for both.
                if (string.IsNullOrEmpty(model.BaseDomainName))
                {
                    model.BaseDomainName = model.DomainName;
                }
                var modelResult = base.Post(model);

                if(modelResult?.Success == true && !string.IsNullOrEmpty(model.MicrosoftGraphPfxCertificatePath))
                {
                    // The id comes from the save result, so the file is linked to the connection
                    // that was just saved.
                    model.Id = modelResult.Value;
                    var pfxFieldInfo = model.GetType().GetProperty(nameof(model.MicrosoftGraphPfxCertificatePath));
                    var adminConfigSetton = ReadConfigSettingFileProperty(pfxFieldInfo, model.ConnectionType);

                    UpdatePlatformConnectionFile(model.MicrosoftGraphPfxCertificatePath, model.Id, adminConfigSetton);
                }
                return modelResult;
            }
            catch (Exception e)
            {
                // Errors from the save or from the file step are logged, audited and answered with
                // the server error response instead of being thrown.
                Logger.Error(e);
                _dependencies.AuditManager.AuditError(AuditMessage.Create(AuditMessageKeys.Generic_Error, new object[] { "Office" }), e);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }
    }
}
