/*
 * Builds the email discovery service for one user of an IMAP scan. It takes the server address and
 * the special folder mappings from the configuration and passes them, with the user and the error
 * tracker, to a new GenericImapMailDiscoveryService.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Imap.EnvironmentScan.Email;

namespace mireza.Migration.Imap.EnvironmentScan
{
    public class GenericImapMailDiscoveryServiceCreator : IMailDiscoveryServiceFactory
    {
        public IEmailDiscoveryService GetEmailDiscoveryService(
            Configuration configuration,
            MelveVia.Grpc.Common.Models.ItemToScan user,
            IUserErrorTracker userErrorTracker,
            System.Threading.CancellationToken cancellationToken)
        {
            var hostname = configuration.ImapServerAddress;
            // The mappings come from the configuration, not from the server.
            var mapping = ((IImapSpecialFolderService)new ConfigSpecialFolderService(configuration)).GetMappings();
            var imapProductDetectionService = new GenericImapMailDiscoveryService(hostname, user, configuration, mapping, userErrorTracker);
            return imapProductDetectionService;
        }
    }
}
