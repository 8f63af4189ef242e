/*
 * Reads the user list from the Azure storage account on the source or destination side and turns
 * it into the domain-items result that the base collector reports. ObtainDomainItems fetches every
 * stored user and keeps only their export names. It raises the items-obtained event with the
 * count, checking the cancellation token before and after that event. FormatResultMessage then
 * picks the source or destination text for the summary.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using PoweredBy.Localization;

namespace mireza.Migration.Azure
{
    public class AzureDomainItemsCollector : BaseDomainItemsCollector
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Source selects the true flag for the storage service and the source message text; any
        /// other value counts as destination.
        /// </summary>
        private readonly PlatformType _platformType;

        public AzureDomainItemsCollector(Configuration configuration, PlatformType platformType, CancellationToken token)
            : base(configuration, token)
        {
            _platformType = platformType;
        }

        protected override DomainItemsResult ObtainDomainItems()
        {
            DomainItemsResult result = new DomainItemsResult
            {
                Domain = _configuration.ExportDomain, Groups = new Dictionary<string, HashSet<string>>()
            };

            var cloudStorageService = new AzureCloudStorageService(
                _configuration,
                _platformType == PlatformType.Source, null, StorageObjectType.Users);

            // Initialise

            cloudStorageService.Init();
            var users = cloudStorageService.GetAllUsers();

            _token.ThrowIfCancellationRequested();

            // Names are deduplicated ignoring case, so "Ann" and "ANN" count once in the total
            // passed to the event.
            result.Users = new HashSet<string>(users.Select(u => u.ExportName), StringComparer.OrdinalIgnoreCase);

            FireItemsObtainedEvent(result.Users.Count);

            _token.ThrowIfCancellationRequested();

            return result;
        }

        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            return string.Format(
                _platformType == PlatformType.Source
                    ? MigrationReadinessTests.SourceData_Success
                    : MigrationReadinessTests.Text_GettingDestinationData, domainItems.Domain, domainItems.Users.Count);
        }
        
        protected override void LogError(Exception ex, string message)
        {
            Log.Error(ex, message);
        }
    }
}
