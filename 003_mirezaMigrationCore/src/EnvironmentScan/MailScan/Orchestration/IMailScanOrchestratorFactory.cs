/*
 * Creates a mail scan orchestrator for a given configuration.
 */
namespace mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration
{
    public interface IMailScanOrchestratorFactory
    {
        IMailScanOrchestrator GetOrchestrator(Configuration configuration);
    }
}
