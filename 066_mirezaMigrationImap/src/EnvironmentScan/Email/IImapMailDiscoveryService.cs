using mireza.Migration.Core.EnvironmentScan.MailScan.Email;

namespace mireza.Migration.Imap.EnvironmentScan.Email
{
    /// <summary>
    /// Discovers the mail of one IMAP account (generic server or Gmail) for the environment scan.
    /// </summary>
    public interface IImapMailDiscoveryService : IEmailDiscoveryService
    {
    }
}
