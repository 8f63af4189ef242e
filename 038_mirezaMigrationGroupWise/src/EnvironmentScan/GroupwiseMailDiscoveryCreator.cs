/*
 * Supplies GroupWise mail discovery: each call builds a new GroupwiseMailDiscoveryService for the
 * given item, configuration and user error tracker.
 */
using System.Threading;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.GroupWise.EnvironmentScan.Email;

namespace mireza.Migration.GroupWise.EnvironmentScan
{
    public class GroupwiseMailDiscoveryCreator : IMailDiscoveryServiceFactory
    {
        public Core.EnvironmentScan.MailScan.Email.IEmailDiscoveryService GetEmailDiscoveryService(
            Core.Configuration configuration, ItemToScan user,
            Core.EnvironmentScan.MailScan.IUserErrorTracker userErrorTracker,
            CancellationToken cancellationToken)
        {
            // The item goes to the constructor both whole and as its ArchivePath, as two separate
            // arguments.
            return new GroupwiseMailDiscoveryService(user, user.ArchivePath, configuration, userErrorTracker);
        }
    }
}
