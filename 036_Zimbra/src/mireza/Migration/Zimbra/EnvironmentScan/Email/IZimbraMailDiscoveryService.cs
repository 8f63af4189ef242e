using mireza.Migration.Core.EnvironmentScan.MailScan.Email;

namespace mireza.Migration.Zimbra.EnvironmentScan.Email
{
    /// <summary>
    /// Lists the mails of one Zimbra account or resource for the environment scan.
    /// </summary>
    public interface IZimbraMailDiscoveryService : IEmailDiscoveryService
    {
    }
}
