/*
 * Serves Office connection details on top of the generic connections controller base, shaping the
 * data on the way in and out. Get cuts a stored certificate path down to its file name before
 * returning it. Post forces the base domain to equal the domain name, applies plan-specific
 * endpoint URLs and saves through the base. After a successful save, it passes any certificate
 * path to the base's file handling under the saved id.
 */
using NLog;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Web.Helpers;
using System;
using System.IO;
using System.Reflection;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Models.Notifications;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsOfficeController : StandardConnectionsController<ConnectionDetailsOfficeModel>
    {
        public ConnectionsOfficeController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        private static readonly Logger Logger = LogManager.GetLogger("Web.ConnectionsOffice");

        [HttpGet]
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Get_Connection_Action", "Office")]
        public override ActionResult<ConnectionDetailsOfficeModel> Get(int id = 0, PlatformConnectionType platformConnectionType = PlatformConnectionType.Source)
        {
            var response = base.Get(id, platformConnectionType);
            // Only the file name is returned to the caller, e.g. a stored path C:\certs\a.pfx
            // comes back as a.pfx.
            if (!string.IsNullOrEmpty(response.Value.MicrosoftGraphPfxCertificatePath))
            {
                response.Value.MicrosoftGraphPfxCertificatePath =
                    Path.GetFileName(response.Value.MicrosoftGraphPfxCertificatePath);
            }
            return response;
        }

        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Post_Connection_Action", "Office")]
        public override NotificationActionResult<int> Post(ConnectionDetailsOfficeModel model)
        {
            try
            {
                // Unlike the Azure AD controller, a base domain that differs from the domain name
                // is overwritten too, so after this step both are always equal.
                if (string.IsNullOrEmpty(model.BaseDomainName) || !model.BaseDomainName.Equals(model.DomainName))
                {
                    model.BaseDomainName = model.DomainName;
                }

                // Runs before the save so that the plan's endpoint URLs are stored with the
                // connection.
                SetSettings(model);
                var result = base.Post(model);
                if (result?.Success == true)
                {
                    model.Id = result.Value;
                    if (!string.IsNullOrEmpty(model.MicrosoftGraphPfxCertificatePath))
                    {
                        var pfxFieldInfo = model.GetType().GetProperty(nameof(model.MicrosoftGraphPfxCertificatePath));
                        var adminConfigSetton = ReadConfigSettingFileProperty(pfxFieldInfo, model.ConnectionType);

                        UpdatePlatformConnectionFile(model.MicrosoftGraphPfxCertificatePath, model.Id, adminConfigSetton);
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                _dependencies.AuditManager.AuditError(AuditMessage.Create(AuditMessageKeys.Generic_Error, new object[] { "Office" }), e);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Overwrites the EWS and autodiscovery URLs for matching plans; for the China21Vianet plan
        /// both point at the fixed endpoint shown. Plans that match no case keep the URLs the
        /// client sent.
        /// </summary>
        private void SetSettings(ConnectionDetailsOfficeModel model)
        {
            switch (model.Office365PlanOption)
            {
                case O365Plan.China21Vianet:
                    model.DirectEwsUrl = "https://partner.outlook.cn";
                    model.AutoDiscoveryUrl = "https://partner.outlook.cn";
                    break;
                case var plan when plan.ToString() == "SpecifiedEws": // O365Plan has no member of this name
                    model.DirectEwsUrl = "https://outlook.apac-01.glob-01.prd.iss.office365.net";
                    model.AutoDiscoveryUrl = "https://partner.outlook.cn";
                    break;
            }
        }
    }
}
