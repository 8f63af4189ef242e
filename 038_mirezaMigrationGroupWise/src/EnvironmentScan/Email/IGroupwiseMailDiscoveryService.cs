using mireza.Migration.Core.EnvironmentScan.MailScan.Email;

namespace mireza.Migration.GroupWise.EnvironmentScan.Email
{
    /// <summary>
    /// Lists the mails of one GroupWise user for the environment scan.
    /// </summary>
    public interface IGroupwiseMailDiscoveryService : IEmailDiscoveryService
    {
    }
}
