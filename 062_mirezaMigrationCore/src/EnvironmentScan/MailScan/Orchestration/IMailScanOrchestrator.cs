/*
 * Declares the mail scan entry points. One factory builds a scan orchestrator from a
 * configuration, and the orchestrator runs a scan with the given options.
 */
using System.Threading;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration
{
   public interface IMailDiscoveryServiceFactory
   {
      /// <summary>
      /// Builds one email discovery service per user, handing it the error tracker and cancellation
      /// token it should use.
      /// </summary>
      IEmailDiscoveryService GetEmailDiscoveryService(
         Configuration configuration,
         ItemToScan user,
         IUserErrorTracker userErrorTracker,
         CancellationToken cancellationToken);
   }

   public interface IMailScanOrchestrator
   {
      void RunScan(EnvironmentScanProcessOptions options);
   }

   public interface IMailScanOrchestratorFactory
   {
      IMailScanOrchestrator GetOrchestrator(Configuration configuration);
   }
}
