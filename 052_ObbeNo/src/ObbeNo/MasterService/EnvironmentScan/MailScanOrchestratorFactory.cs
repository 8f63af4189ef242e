/*
 * Chooses a mail discovery service creator from the configuration's export platform and wraps it
 * in a MailScanOrchestrator, together with an email stats aggregator built for the same
 * configuration. Returns null for a platform not listed, and for the Google Apps platform when the
 * email API is neither GMailAPI nor Imap.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.ExchangeWS.EnvironmentScan.MailScan;
using mireza.Migration.GroupWise.EnvironmentScan;
using mireza.Migration.Imap.EnvironmentScan;
using mireza.Migration.Notes.EnvironmentScan;
using mireza.Migration.Pst.EnvironmentScan;
using mireza.Migration.Zimbra.EnvironmentScan;

namespace PoweredBy.MasterService.EnvironmentScan
{
    public class MailScanOrchestratorFactory : IMailScanOrchestratorFactory
    {
        public IMailScanOrchestrator GetOrchestrator(Configuration configuration)
        {
            // The aggregator is built before the platform is checked, so it is created even when
            // the method ends up returning null.
            var emailStatsAggregator = new EmailStatsAggregator(configuration, new DbAccessCreator());
            // This check runs before the switch, so any platform it matches is handled by the
            // Exchange creator and never reaches the switch.
            if (PlatformVersionHelper.IsExportPlatformHostedExchangeAndO365And2007Plus(configuration.MigrationPlatform))
            {
                return new MailScanOrchestrator(configuration, emailStatsAggregator, new ExchangeMailDiscoveryServiceCreator());
            }

            switch (configuration.MigrationPlatform)
            {
                case MigrationPlatformExport.Zimbra:
                    return new MailScanOrchestrator(configuration, emailStatsAggregator, new ZimbraMailDiscoveryServiceCreator());
                
                case MigrationPlatformExport.GoogleAppsMigration:
                    // Any Google email API value other than the two handled here breaks out of the
                    // switch and falls through to return null.
                    switch (configuration.GoogleExportEmailApi)
                    {
                        case GoogleExportEmailApi.GMailAPI:
                            return new MailScanOrchestrator(configuration, emailStatsAggregator, new mireza.Migration.Google.EnvironmentScan.MailScan.GoogleMailDiscoveryServiceCreator());
                        case GoogleExportEmailApi.Imap:
                            return new MailScanOrchestrator(configuration, emailStatsAggregator, new GmailImapMailDiscoveryServiceCreator());
                    }

                    break;
                case MigrationPlatformExport.ConsumerGmail:
                    // Consumer Gmail always uses the Gmail IMAP creator, the same one used by
                    // Google Apps when Imap is selected.
                    return new MailScanOrchestrator(configuration, emailStatsAggregator, new GmailImapMailDiscoveryServiceCreator());

                case MigrationPlatformExport.Imap:
                case MigrationPlatformExport.ConsumerYahoo:
                case MigrationPlatformExport.ConsumerOutlook:
                    // Generic IMAP and the Yahoo and Outlook consumer platforms share one IMAP
                    // discovery creator.
                    return new MailScanOrchestrator(configuration, emailStatsAggregator, new GenericImapMailDiscoveryServiceCreator());
                
                case MigrationPlatformExport.LotusNotes:
                    return new MailScanOrchestrator(configuration, emailStatsAggregator, new NotesMailDiscoveryServiceCreator());
                
                case MigrationPlatformExport.GroupWise65:
                case MigrationPlatformExport.GroupWise70:
                case MigrationPlatformExport.GroupWise80:
                case MigrationPlatformExport.GroupWise2014:
                    return new MailScanOrchestrator(configuration, emailStatsAggregator, new GroupwiseMailDiscoveryCreator());
                
                case MigrationPlatformExport.Pst:
                    return new MailScanOrchestrator(configuration, emailStatsAggregator, new PstMailDiscoveryServiceCreator());


            }

            // Callers must handle a null orchestrator for any platform not matched above.
            return null;
        }
    }
}
