/*
 * Collects a domain's user list from Google Cloud Storage for the migration readiness check.
 * ObtainDomainItems creates a GoogleCloudStorageService, calls Init, then reads all users and
 * returns their export names with an empty group map. FormatResultMessage then turns that result
 * into a source or destination message, depending on the platform type fixed at construction.
 */
using System.Collections.Generic;
using System.Linq;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using mireza.Migration.Google.CloudStorage;
using NLog;
using PoweredBy.Localization;
using System;
using System.Threading;

namespace mireza.Migration.Google.DomainItems
{
    public class GoogleCloudStorageDomainItemsCollector : BaseDomainItemsCollector
    {
        private static readonly ILogger _logger = LogManager.GetLogger(nameof(GoogleCloudStorageDomainItemsCollector));

        private readonly PlatformType _platformType;

        public GoogleCloudStorageDomainItemsCollector(Configuration configuration, PlatformType platformType,
            CancellationToken token)
            : base(configuration, token)
        {
            _platformType = platformType;
        }

        protected override DomainItemsResult ObtainDomainItems()
        {
            // The domain is always ExportDomain, even for the destination platform. Groups are
            // never collected here, so the map stays empty and its count is zero.
            DomainItemsResult domainItems = new DomainItemsResult()
            {
                Domain = _configuration.ExportDomain,
                Groups = new Dictionary<string, HashSet<string>>(),
            };

            // The second argument is true only for the source platform. Init is called before any
            // user is read.
            GoogleCloudStorageService googleCloudStorageService =
                new GoogleCloudStorageService(_configuration, _platformType == PlatformType.Source);
            googleCloudStorageService.Init();
            List<UserConfiguration> users = googleCloudStorageService.GetAllUsers();
            _token.ThrowIfCancellationRequested();

            // Names that differ only in case collapse into one entry, so the reported count can be
            // lower than users.Count; for example, "Ann" and "ann" count once.
            domainItems.Users = new HashSet<string>(users.Select(x => x.ExportName), StringComparer.OrdinalIgnoreCase);
            FireItemsObtainedEvent(domainItems.Users.Count);

            _token.ThrowIfCancellationRequested();

            return domainItems;
        }

        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            // Both texts receive the same two arguments: the domain and the user count.
            string successMessage = _platformType == PlatformType.Source
                ? MigrationReadinessTests.SourceData_Success
                : MigrationReadinessTests.Text_GettingDestinationData;

            return string.Format(successMessage, domainItems.Domain, domainItems.Users.Count);
        }

        protected override void LogError(Exception ex, string message)
        {
            _logger.Error(ex, message);
        }
    }
}
