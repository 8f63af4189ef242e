/*
 * Builds the email discovery service for one scanned user from the configuration, a per-user error
 * tracker and a cancellation token.
 */
using MelveVia.Grpc.Common.Models;
using System.Threading;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration
{
    public interface IMailDiscoveryServiceFactory
    {
        IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration, ItemToScan user, IUserErrorTracker userErrorTracker, CancellationToken cancellationToken);
    }
}
