/*
 * Collects a Google domain's user list for the migration readiness check. Each call builds a fresh
 * GoogleAdminService for it. ObtainDomainItems reads users with GetUserList, keeps their export
 * names in a case-insensitive set and leaves groups empty. FormatResultMessage reports the domain
 * and user count with a source or destination text chosen by platform type.
 */
using System.Collections.Generic;
using System.Linq;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using NLog;
using PoweredBy.Localization;
using System;
using System.Threading;

namespace mireza.Migration.Google.DomainItems
{
    public class GoogleVaultDomainItemsCollector : BaseDomainItemsCollector
    {
        private static readonly ILogger _logger = LogManager.GetLogger(nameof(GoogleVaultDomainItemsCollector));
        private readonly PlatformType _platformType;

        public GoogleVaultDomainItemsCollector(Configuration configuration, PlatformType platformType,
            CancellationToken token)
            : base(configuration, token)
        {
            _platformType = platformType;
        }

        protected override DomainItemsResult ObtainDomainItems()
        {
            // The result always names ExportDomain, whichever platform is queried. The group map
            // stays empty, so its count is zero.
            DomainItemsResult domainItems = new DomainItemsResult()
            {
                Domain = _configuration.ExportDomain,
                Groups = new Dictionary<string, HashSet<string>>(),
            };

            // The admin service is created on every call and not kept between calls.
            List<UserConfiguration> users = BuildGoogleAdminService().GetUserList(null, null, null, true);
            _token.ThrowIfCancellationRequested();

            // Export names that differ only in case count once, so the reported number can be
            // below users.Count.
            domainItems.Users = new HashSet<string>(users.Select(x => x.ExportName), StringComparer.OrdinalIgnoreCase);
            FireItemsObtainedEvent(domainItems.Users.Count);

            _token.ThrowIfCancellationRequested();

            return domainItems;
        }

        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            string successMessage = _platformType == PlatformType.Source
                ? MigrationReadinessTests.SourceData_Success
                : MigrationReadinessTests.Text_GettingDestinationData;

            return string.Format(successMessage, domainItems.Domain, domainItems.Users.Count);
        }

        private GoogleAdminService BuildGoogleAdminService()
        {
            // Source uses GoogleExportDomain with the export admin and true; destination uses
            // ImportDomain with the GMail admin and false.
            if (_platformType == PlatformType.Source)
            {
                return new GoogleAdminService(_configuration, _configuration.GoogleExportDomain,
                    _configuration.GoogleExportAdminName, true);
            }

            return new GoogleAdminService(_configuration, _configuration.ImportDomain, _configuration.GMailAdminName,
                false);
        }

        protected override void LogError(Exception ex, string message)
        {
            _logger.Error(ex, message);
        }
    }
}
