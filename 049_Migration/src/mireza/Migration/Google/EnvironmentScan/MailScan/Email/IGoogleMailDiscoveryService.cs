using mireza.Migration.Core.EnvironmentScan.MailScan.Email;

namespace mireza.Migration.Google.EnvironmentScan.MailScan.Email
{
    /// <summary>
    /// Discovers the mail in a Google mailbox for the environment scan.
    /// </summary>
    public interface IGoogleMailDiscoveryService : IEmailDiscoveryService
    {
    }
}
