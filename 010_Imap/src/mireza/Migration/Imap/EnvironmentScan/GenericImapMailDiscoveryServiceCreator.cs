/*
 * Builds a GenericImapMailDiscoveryService for a scan, choosing the IMAP host and the special
 * folder source from the configured platform. Outlook and Yahoo get fixed host names and their own
 * folder services. Every other platform uses the configured server address and reads its folder
 * mappings from configuration. The chosen service's mappings are computed once and handed to the
 * discovery service.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Imap.EnvironmentScan.Email;
using System.Threading;

namespace mireza.Migration.Imap.EnvironmentScan
{
    /// <summary>
    /// Factory for the <see cref="GenericImapMailDiscoveryService"/>
    /// </summary>
    /// <seealso cref="mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration.IMailDiscoveryServiceFactory" />
    public class GenericImapMailDiscoveryServiceCreator : IMailDiscoveryServiceFactory
    {
        /// <summary>
        /// Creates a <see cref="IEmailDiscoveryService"/> for a specified configuration.
        /// </summary>
        public IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration,
            ItemToScan user,
            IUserErrorTracker userErrorTracker,
            CancellationToken cancellationToken)
        {
            string hostName;
            IImapSpecialFolderService imapService;
            // SSL is requested for every platform, and no branch changes it.
            var useSSL = true;
            // ReSharper disable once SwitchStatementMissingSomeCases
            switch (configuration.MigrationPlatform)
            {
                case MigrationPlatformExport.OutlookImap:
                    hostName = "imap-mail.outlook.com";
                    imapService = new OutlookSpecialFolders();
                    break;

                case MigrationPlatformExport.YahooImap:
                    hostName = "imap.mail.yahoo.com";
                    imapService = new DefaultSpecialFolderService();
                    break;
                // Any platform not listed above lands here, and hostName is whatever
                // ImapServerAddress holds, so an unset address reaches the service as is.
                default:
                    // Custom should always use TLS/SSL
                    hostName = configuration.ImapServerAddress;
                    imapService = new ConfigSpecialFolderService(configuration);
                    break;
            }

            // The mappings are computed now, at creation time, and passed in as a finished
            // dictionary.
            var folderMappings = imapService.GetMappings();

            return new GenericImapMailDiscoveryService(hostName, user, configuration,
                folderMappings,
                userErrorTracker, useSSL);
        }
    }
}
