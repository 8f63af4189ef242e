using System;
using System.Dynamic;
using System.Security.Cryptography;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Configuration;
using MelveVia.Migrate.Migration.Core.Configuration.SharePoint;
using Newtonsoft.Json;
using NLog;
using ObbeNo.Domain.Configs;
using ObbeNo.Web.FileManagement.Interfaces;
using ObbeNo.Common;
using ObbeNo.Common.Headers;
using ObbeNo.Domain;
using ObbeNo.Domain.Configs.File;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.ConfigurationModels;
using ObbeNo.Domain.ConfigurationModels.Domain;
using ObbeNo.Domain.ConfigurationModels.RoleBased;
using ObbeNo.Web.Helpers;
using ObbeNo.Web.Models.Configuration;
using ObbeNo.Web.Models.Notifications;
using ObbeNo.Web.Security;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core.Configuration.Exchange;
using MelveVia.Migrate.Migration.Core.Validation.Configuration;
using Newtonsoft.Json.Linq;

namespace ObbeNo.Web.Controllers
{
    [Authorize]
    public class SharePointExportController : StandardConfigController<SharePointExportModel, ObbeNo.Domain.ConfigurationModels.Domain.SharePointExport, SharePointExportAdvancedModel, SharePointExportAdvanced>
    {
        public SharePointExportController(
            ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        /// <summary>
        /// Any domain prefix before the last backslash is stripped from the on-premises admin name,
        /// so only the account part is saved; for example, "DOM\\admin" becomes "admin". Blank
        /// names are left as they are.
        /// </summary>
        public override NotificationActionResult Post(SharePointExportModel model)
        {
            if (!string.IsNullOrWhiteSpace(model.SharePointOnPremiseAdminName))
            {
                int slashIndex = model.SharePointOnPremiseAdminName.LastIndexOf('\\');
                if (slashIndex != -1)
                {
                    // LastIndexOf is used so that with several backslashes only the text after the
                    // final one remains.
                    model.SharePointOnPremiseAdminName = model.SharePointOnPremiseAdminName.Substring(slashIndex + 1);
                }
            }
            return base.Post(model);
        }
    }
}
