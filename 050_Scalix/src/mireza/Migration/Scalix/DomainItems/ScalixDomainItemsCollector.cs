/*
 * Collects the user names of the export domain from the Scalix server. ObtainDomainItems lists
 * every user through ScalixService, keeps their export names and fires the count. The other two
 * overrides format the success message and write errors to the logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using mireza.Common.MigrationReadiness;
using C=PoweredBy.Localization.MigrationReadinessTests;
using NLog;

namespace mireza.Migration.Scalix.DomainItems
{
    public class ScalixDomainItemsCollector : BaseDomainItemsCollector
    {
        private static readonly Logger Logger = LogManager.GetLogger("ScalixDomainItemsCollector");

        public ScalixDomainItemsCollector(Configuration configuration, CancellationToken token)
            : base(configuration, token)
        {
        }

        protected override DomainItemsResult ObtainDomainItems()
        {
            var itemsResult = new DomainItemsResult(this._configuration.ExportDomain);

            var service = new ScalixService(_configuration);

            // This listing makes many server calls; cancellation is only checked after it returns.
            var users = service.GetAllScalixUsers();
            _token.ThrowIfCancellationRequested();

            // The set ignores case, so export names that differ only by case count as a single
            // user.
            itemsResult.Users = new HashSet<string>(users.Select(u=>u.ExportUserName), StringComparer.OrdinalIgnoreCase);

            FireItemsObtainedEvent(itemsResult.Users.Count);

            return itemsResult;
        }

        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            return string.Format(C.SourceData_Success, domainItems.Domain, domainItems.Users.Count);
        }

        protected override void LogError(Exception ex, string message)
        {
            Logger.Error(ex, message);
        }
    }
}
