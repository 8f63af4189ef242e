/*
 * Gathers the user names of the configured export domain from a SharePoint on-premises admin
 * service and reports how many were found. ObtainDomainItems builds the admin service from the
 * configuration, reads users from the export MySite URL, fires the items-obtained event with the
 * count, checks cancellation, and logs and returns the result. The other two overrides give the
 * base collector its success message and its error logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using NLog;

using Localization = PoweredBy.Localization;

namespace mireza.Migration.ExchangeWS.DomainItems
{
    public class SharePointDomainItemsCollector : BaseDomainItemsCollector
    {
        public SharePointDomainItemsCollector(Configuration configuration, CancellationToken token) : base(configuration, token)
        {
        }

        private static readonly Logger TraceLogger = LogManager.GetLogger(@"SharePointDomainItems");

        protected override DomainItemsResult ObtainDomainItems()
        {
            var result = new DomainItemsResult(_configuration.ExportDomain);
            var oneDriveFactory = new OneDriveSharePointObjectFactory(new ConfigurationResolver(_configuration, true, true));
            var adminService = new SharePointOnPremiseAdminService(_configuration, oneDriveFactory.CreateOneDriveCsom());
            
            List<UserConfiguration> users = adminService.GetUsersList(_configuration.SharePointOnPremiseMySiteUrlExport);
            // The set ignores case, so names that differ only in case count once: "Alice" and
            // "alice" give a count of 1.
            result.Users = new HashSet<string>(users.Select(v => v.ExportName), StringComparer.OrdinalIgnoreCase);

            // The event fires before the cancellation check, so the count is reported even when
            // the token was cancelled during the fetch.
            FireItemsObtainedEvent(result.Users.Count);
            _token.ThrowIfCancellationRequested();
            
            TraceLogger.Debug(@"SharePoint Administration Domain Items",result);
            return result;
        }

        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            // The success text is formatted with the domain and the number of distinct user names.
            return string.Format(Localization.MigrationReadinessTests.SourceData_Success, domainItems.Domain, domainItems.Users.Count);
        }

        protected override void LogError(Exception ex, string message)
        {
            TraceLogger.Error(ex, message);
        }
    }
}
