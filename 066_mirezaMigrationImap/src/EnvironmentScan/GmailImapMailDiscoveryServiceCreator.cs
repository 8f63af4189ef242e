/*
 * Factory that builds the Gmail IMAP discovery service. Each call creates a new
 * GMailImapSpecialFolderService and passes its mappings to a new GmailImapMailDiscoveryService,
 * together with the configuration, user and error tracker.
 */
namespace mireza.Migration.Imap.EnvironmentScan {
  using mireza.Migration.Core;
  using mireza.Migration.Core.EnvironmentScan.MailScan;
  using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
  using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
  using mireza.Migration.Imap.EnvironmentScan.Email;
  using mireza.Migration.Google.Export;

  using MelveVia.Grpc.Common.Models;

  using System.Threading;

  public class GmailImapMailDiscoveryServiceCreator : IMailDiscoveryServiceFactory {
    public GmailImapMailDiscoveryServiceCreator() {
    }

    public IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration, ItemToScan user, IUserErrorTracker userErrorTracker, CancellationToken cancellationToken) {
      // Mappings are fetched again on each call rather than cached between services.
      var service = new GMailImapSpecialFolderService();
      return new GmailImapMailDiscoveryService(user, configuration, service.GetMappings(), userErrorTracker);
    }
  }
}
