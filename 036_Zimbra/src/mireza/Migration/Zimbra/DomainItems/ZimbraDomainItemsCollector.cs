/*
 * Builds the set of export user names for the configured Zimbra domain by querying accounts and
 * then resources over SOAP, raising a count event after each query and checking for cancellation
 * between the steps.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using NLog;
using System.Linq;
using PoweredBy.Common.Utils;
using PoweredBy.Localization;

namespace mireza.Migration.Zimbra.DomainItems
{
    public class ZimbraDomainItemsCollector : BaseDomainItemsCollector
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(ZimbraDomainItemsCollector));

        public ZimbraDomainItemsCollector(Configuration configuration, CancellationToken token) : base(configuration, token) { }

        protected override DomainItemsResult ObtainDomainItems()
        {
            DomainItemsResult result = new DomainItemsResult(_configuration.ExportDomain);
            var config = new ZimbraToken(_configuration);

            var service = new ZimbraService(config, _configuration);
            var zimbraUsers = service.GetAllZimbraUsers(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress),
                string.Empty, _configuration.ZimbraDomain);

            // Checked after each server call so that cancellation stops the work before the next
            // query.
            _token.ThrowIfCancellationRequested();

            FireItemsObtainedEvent(zimbraUsers.Count);

            // try to collect resources and and add them to the list of users
            SafeActionUtil.Execute(() =>
            {
                // Resources are appended to the same list, so they are reported and returned as
                // users.
                zimbraUsers.AddRange(service.GetAllZimbraResources(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress),
                    string.Empty, _configuration.ZimbraDomain));
            });

            _token.ThrowIfCancellationRequested();

            // Reports the combined count of accounts and resources.
            FireItemsObtainedEvent(zimbraUsers.Count);

            // Names are compared case-insensitively, so names that differ only by case collapse
            // into one. Users.Count can therefore be lower than the count reported above.
            result.Users = new HashSet<string>(zimbraUsers.Select(u => u.ExportUserName), StringComparer.OrdinalIgnoreCase);

            return result;
        }

        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            // The message shows the domain and the number of distinct user names.
            return string.Format(MigrationReadinessTests.SourceData_Success, domainItems.Domain, domainItems.Users.Count);
        }

        protected override void LogError(Exception ex, string message)
        {
            logger.Error(ex, message);
        }
    }
}
