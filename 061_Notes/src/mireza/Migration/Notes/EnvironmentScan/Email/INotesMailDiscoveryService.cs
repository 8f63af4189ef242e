using mireza.Migration.Core.EnvironmentScan.MailScan.Email;

namespace mireza.Migration.Notes.EnvironmentScan.Email
{
    /// <summary>
    /// Lists the mails of one Notes user for the environment scan.
    /// </summary>
    public interface INotesMailDiscoveryService : IEmailDiscoveryService
    {
    }
}
