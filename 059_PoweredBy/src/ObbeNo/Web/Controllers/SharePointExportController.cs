/*
 * Configuration controller for the SharePoint export settings. It reuses the generic load, default
 * and save actions of StandardConfigController and overrides only Post, which trims a domain
 * prefix from the on-premise admin name before saving.
 */
using System;
using System.Dynamic;
using System.Security.Cryptography;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Configuration;
using PoweredBy.Web.Models.Notifications;
using mireza.Common.Extensions;
using Newtonsoft.Json.Linq;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class SharePointExportController : StandardConfigController<SharePointExportModel, PoweredBy.Domain.ConfigurationModels.Domain.SharePointExport, SharePointExportAdvancedModel, SharePointExportAdvanced>
    {
        public SharePointExportController(
            ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        /// <summary>
        /// Keeps only the text after the last backslash, so DOMAIN\admin becomes admin and a\b\c
        /// becomes c. A name with no backslash, or a null or whitespace name, is left alone, and a
        /// trailing backslash leaves an empty name. The trimmed value is what base.Post validates
        /// and saves.
        /// </summary>
        public override NotificationActionResult Post(SharePointExportModel model)
        {
            if (!string.IsNullOrWhiteSpace(model.SharePointOnPremiseAdminName))
            {
                int slashIndex = model.SharePointOnPremiseAdminName.LastIndexOf('\\');
                if (slashIndex != -1)
                {
                    model.SharePointOnPremiseAdminName = model.SharePointOnPremiseAdminName.Substring(slashIndex + 1);
                }
            }
            return base.Post(model);
        }
    }
}
