/*
 * Builds a PstMailDiscoveryService for one user from the PST paths listed in that user's
 * ArchivePath. The service does no work until its Find results are enumerated.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Pst.EnvironmentScan.Email;
using MelveVia.Grpc.Common.Models;
using NLog;
using System.Threading;

namespace mireza.Migration.Pst.EnvironmentScan
{
    public class PstMailDiscoveryServiceCreator : IMailDiscoveryServiceFactory
    {
        public PstMailDiscoveryServiceCreator()
        { }

        public IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration, ItemToScan user, IUserErrorTracker userErrorTracker, CancellationToken cancellationToken)
        {
            // Splits on semicolons and drops empty entries, but does not trim them:
            // "a.pst;;b.pst;" gives two paths, and " b.pst" would keep its leading space.
            var pstFilePaths = user.ArchivePath.Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries);

            var discoveryService = new PstMailDiscoveryService(
                user,
                pstFilePaths,
                configuration,
                userErrorTracker);

            return discoveryService;
        }
    }
}
