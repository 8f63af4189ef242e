/*
 * Builds the mail scan orchestrator that suits the source platform in a loaded configuration. One
 * call creates an email statistics aggregator from the configuration and the injected database
 * access creator, then picks the discovery service creator from the configuration's migration
 * platform. It returns a MailScanOrchestrator that combines the configuration, the aggregator and
 * that creator. Platforms that match no case give null, so callers must check the result.
 */
using System;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.ExchangeWS.EnvironmentScan.MailScan;
using mireza.Migration.GroupWise.EnvironmentScan;
using mireza.Migration.Imap.EnvironmentScan;
using mireza.Migration.Google.EnvironmentScan.MailScan;
using mireza.Migration.Notes.EnvironmentScan;
using mireza.Migration.Pst.EnvironmentScan;
using mireza.Migration.Zimbra.EnvironmentScan;

public sealed class MailScanOrchestratorFactory : IMailScanOrchestratorFactory
{
    private readonly IDbAccessCreator _dbAccessCreator;

    public MailScanOrchestratorFactory(IDbAccessCreator dbAccessCreator)
    {
        // The database access creator is required up front, because every orchestrator this
        // factory builds gets an aggregator that depends on it.
        _dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));
    }

    public IMailScanOrchestrator GetOrchestrator(Configuration configuration)
    {
        // The aggregator is created before the platform is checked, so it is built even when the
        // method ends up returning null.
        var emailStatsAggregator = new EmailStatsAggregator(configuration, _dbAccessCreator);
        switch (configuration.MigrationPlatform)
        {
            case MigrationPlatformExport.GoogleAppsMigration:
                return new MailScanOrchestrator(configuration, emailStatsAggregator, new GoogleMailDiscoveryServiceCreator());
            // The constant Google case is tested first, so a platform that also satisfies this
            // helper still gets the Google creator. Any other platform the helper accepts uses the
            // Exchange creator.
            case MigrationPlatformExport platform when PlatformVersionHelper.IsExportPlatformHostedExchangeAndO365And2007Plus(platform):
                return new MailScanOrchestrator(configuration, emailStatsAggregator,
                    new ExchangeMailDiscoveryServiceCreator());
            
            case MigrationPlatformExport.LotusNotes:
                return new MailScanOrchestrator(configuration, emailStatsAggregator, new NotesMailDiscoveryServiceCreator());
            // All four GroupWise versions use the same discovery creator. Only the source platform
            // decides which scanner runs.
            case MigrationPlatformExport.GroupWise65:
            case MigrationPlatformExport.GroupWise70:
            case MigrationPlatformExport.GroupWise80:
            case MigrationPlatformExport.GroupWise2014:
                return new MailScanOrchestrator(configuration, emailStatsAggregator, new GroupwiseMailDiscoveryCreator());
            case MigrationPlatformExport.Pst:
                return new MailScanOrchestrator(configuration, emailStatsAggregator, new PstMailDiscoveryServiceCreator());
                
            case MigrationPlatformExport.Zimbra:
                return new MailScanOrchestrator(configuration, emailStatsAggregator,
                    new ZimbraMailDiscoveryServiceCreator());
                
            case MigrationPlatformExport.Imap:
                return new MailScanOrchestrator(configuration, emailStatsAggregator,
                    new GenericImapMailDiscoveryServiceCreator());
        }

        // An unknown or unsupported platform comes out as null and not as an exception.
        return null;
    }
}
