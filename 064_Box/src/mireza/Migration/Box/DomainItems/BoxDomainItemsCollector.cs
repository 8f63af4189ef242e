/*
 * Collects the Box export domain's user names for a readiness check. ObtainDomainItems lists users
 * through BoxAdminService with the export credentials and keeps their export names in a
 * case-insensitive set. It then honours cancellation, reports the count through an event and
 * returns the set. FormatResultMessage puts the domain and the user count into the localized
 * success message.
 */
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace mireza.Migration.Box.DomainItems
{
    public class BoxDomainItemsCollector: BaseDomainItemsCollector
    {
        public BoxDomainItemsCollector(Configuration configuration, CancellationToken token) : base(configuration, token)
        {
        }

        protected override DomainItemsResult ObtainDomainItems()
        {
            var result = new DomainItemsResult(_configuration.ExportDomain);

            var exportAdminService = new BoxAdminService(_configuration, StringResolver.Resolve(-1449149358), string.Empty, _configuration.BoxClientIdExport, _configuration.BoxClientSecretExport, _configuration.BoxAdminEmailExport);
            // The case-insensitive set merges names that differ only by case, so the count can be
            // lower than the number of listed users.
            result.Users = new HashSet<string>(exportAdminService.GetUserList().Select(x => x.ExportName), StringComparer.OrdinalIgnoreCase);

            // Cancellation is checked only after the full user list has been fetched.
            _token.ThrowIfCancellationRequested();

            FireItemsObtainedEvent(result.Users.Count);

            _logger.Debug("Items Obtained: {DomainItemsResult}", result);

            return result;
        }

        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            return string.Format(PoweredBy.Localization.MigrationReadinessTests.SourceData_Success,
                domainItems.Domain, domainItems.Users.Count);
        }

        protected override void LogError(Exception ex, string message)
        {
            _logger.Error(ex, message);
        }

        private static readonly Logger _logger = LogManager.GetLogger("BoxDomainItemsCollector");
    }
}
