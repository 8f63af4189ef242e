/*
 * Creates a PST discovery service for a user, treating the user's ArchivePath as a
 * semicolon-separated list of PST file paths.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Pst.EnvironmentScan.Email;
using System;
using System.Threading;

namespace mireza.Migration.Pst.EnvironmentScan
{
    public class PstMailDiscoveryServiceCreator : IMailDiscoveryServiceFactory
    {
        public IEmailDiscoveryService GetEmailDiscoveryService(Core.Configuration configuration, ItemToScan user, IUserErrorTracker userErrorTracker, CancellationToken cancellationToken)
        {
            // Empty entries are dropped, so "a.pst;;b.pst;" yields two paths.
            var filePaths = user.ArchivePath.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            return new PstMailDiscoveryService(user, filePaths, configuration, userErrorTracker);
        }
    }
}
