/*
 * Collects the set of user names on one side of a migration, picking the source or destination
 * domain by the platform type given at construction. For the source it lists team members through
 * the admin service and takes their export names; for the destination it asks a service writer for
 * team members and takes their profile emails. In both cases the names go into a case-insensitive
 * set. After collecting, it checks for cancellation, raises the items-obtained event with the user
 * count, and returns the result that the base class later formats into a success message.
 */
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PoweredBy.Localization;
using DDropbox = global::Dropbox.Api;

namespace mireza.Migration.Dropbox.DomainItems
{
    public class DropboxDomainItemsCollector : BaseDomainItemsCollector
    {
        private static readonly Logger s_logger = LogManager.GetLogger(nameof(DropboxDomainItemsCollector));

        private readonly PlatformType _platformType;

        public DropboxDomainItemsCollector(Configuration configuration, PlatformType platformType,
            CancellationToken token) : base(configuration, token)
        {
            _platformType = platformType;
        }

        protected override DomainItemsResult ObtainDomainItems()
        {
            var domainItems = new DomainItemsResult(_platformType == PlatformType.Source
                ? _configuration.ExportDomain
                : _configuration.ImportDomain)
            {
                Users = _platformType == PlatformType.Source
                    ? GetDropboxDomainUsers()
                    : GetDropboxDestinationUsers(),
            };

            // Checked only after the user listing returns, so a run cancelled during listing
            // throws here and never raises the count event.
            _token.ThrowIfCancellationRequested();

            FireItemsObtainedEvent(domainItems.Users.Count);

            return domainItems;
        }

        private HashSet<string> GetDropboxDomainUsers()
        {
            DropboxServiceInitArgs args = new DropboxServiceInitArgs(_configuration, "tem_admin", null, null);

            DropboxAdminService service = new DropboxAdminService(_configuration, args);

            return new HashSet<string>(service.GetAllUsers().Select(
                                    u => u.ExportName), StringComparer.OrdinalIgnoreCase);
        }

        private HashSet<string> GetDropboxDestinationUsers()
        {
            DropboxServiceInitArgs args = new DropboxServiceInitArgs(_configuration, "tem_admin", null, null);

            var writer = new DropboxServiceFactory(_configuration)
                .CreateServiceWriter(args);

            // Unlike the source path, these emails are not lowercased, so the ignore-case comparer
            // is what keeps differently cased copies of one address from being counted twice.
            return new HashSet<string>(writer.GetUsers(new DDropbox.Team.MembersListArg())
                                    .Select(u => u.Profile?.Email), StringComparer.OrdinalIgnoreCase);
        }

        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            // Passes the domain and then the user count as the format arguments of the chosen
            // resource string.
            return string.Format(_platformType == PlatformType.Source
                    ? MigrationReadinessTests.SourceData_Success
                    : MigrationReadinessTests.DestinationData_Success,
                    domainItems.Domain, domainItems.Users.Count);
        }

        protected override void LogError(Exception ex, string message)
        {
            s_logger.Error(ex, message);
        }
    }
}
