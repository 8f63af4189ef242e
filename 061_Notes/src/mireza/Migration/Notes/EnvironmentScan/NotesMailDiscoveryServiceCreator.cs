using System.Threading;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;

namespace mireza.Migration.Notes.EnvironmentScan
{
    /// <summary>
    /// Factory that creates the Notes mail discovery service for a scanned user.
    /// </summary>
    public class NotesMailDiscoveryServiceCreator : IMailDiscoveryServiceFactory
    {
        public IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration, ItemToScan user,
            IUserErrorTracker userErrorTracker, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The user's archive paths (if any) are passed on; the mail file itself is looked up
            // in the Domino directory by the service.
            return new NotesMailDiscovery(user, user.ArchivePath ?? string.Empty, configuration, userErrorTracker);
        }
    }
}
