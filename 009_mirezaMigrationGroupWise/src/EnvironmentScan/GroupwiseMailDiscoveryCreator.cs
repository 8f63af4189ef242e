/*
 * Builds the GroupWise mail discovery service for one scanned user. It passes along the
 * configuration, the error tracker and the archive path taken from that same user item. Every call
 * creates a new service, and nothing is cached between users.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.EmailModel;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.GroupWise.EnvironmentScan.Email;
using Configuration = mireza.Migration.Core.Configuration;

namespace mireza.Migration.GroupWise.EnvironmentScan
{
    public class GroupwiseMailDiscoveryCreator : IMailDiscoveryServiceFactory
    {
        public IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration, ItemToScan user,
            IUserErrorTracker userErrorTracker, System.Threading.CancellationToken cancellationToken)
        {
            var service =
                new GroupwiseMailDiscoveryService(user, user.ArchivePath, configuration, userErrorTracker);

            return service;
        }
    }
}
