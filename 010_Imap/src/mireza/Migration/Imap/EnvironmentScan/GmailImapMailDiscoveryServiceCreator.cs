/*
 * Builds a GmailImapMailDiscoveryService for a scan and gives it the special folder mappings from
 * GMailImapSpecialFolderService. Unlike the generic creator, it picks no host or SSL setting,
 * because the service logs in through LoginGmail.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Google.Export;
using mireza.Migration.Imap.EnvironmentScan.Email;
using System.Threading;

namespace mireza.Migration.Imap.EnvironmentScan
{
    /// <summary>
    /// Factory for the <see cref="GmailImapMailDiscoveryService"/>
    /// </summary>
    /// <seealso cref="mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration.IMailDiscoveryServiceFactory" />
    public class GmailImapMailDiscoveryServiceCreator : IMailDiscoveryServiceFactory
    {
        /// <summary>
        /// Creates a <see cref="IEmailDiscoveryService"/> for a specified configuration.
        /// </summary>
        public IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration,
            ItemToScan user,
            IUserErrorTracker userErrorTracker,
            CancellationToken cancellationToken)
        {
            // A new folder service is made on every call, and its mappings decide which label the
            // scan treats as Deleted.
            var imapService = new GMailImapSpecialFolderService();

            return new GmailImapMailDiscoveryService(user, configuration, imapService.GetMappings(), userErrorTracker);
        }
    }
}
