using System.Collections.Generic;
using System.Threading;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;

namespace mireza.Migration.Pst.EnvironmentScan.Email
{
    /// <summary>
    /// Discovers the mail in a user's PST archives for the environment scan, for all of them or
    /// for one file.
    /// </summary>
    public interface IPstMailDiscoveryService : IEmailDiscoveryService
    {
        IEnumerable<EmailScanItem> Find(string filePath, CancellationToken cancellationToken);
    }
}
