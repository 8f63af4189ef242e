using mireza.Common;
using mireza.Migration.Amazon;
using mireza.Migration.Azure;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.ExchangeWS;
using mireza.Migration.Google;
using mireza.Migration.Google.CloudStorage;


/// <summary>
/// Provide an instance to import monitor factory to publish items into another frm work.
/// </summary>
public sealed class ImportMonitorFactory : IImportMonitorFactory
{
    /// <summary>
    /// Constructor for factory
    /// </summary>
    public ImportMonitorFactory()
    {

    }


    /// <summary>
    /// Get an instance to import monitor
    /// </summary>
    /// <param name="configuration"></param>
    /// <param name="userConfiguration"></param>
    /// <param name="statistics"></param>
    /// <param name="dryRun"></param>
    /// <returns></returns>
    public IImportMonitor GetImportMonitor(Configuration configuration, UserConfiguration userConfiguration, UserStatistics statistics, bool dryRun = false)
    {

        // Null means no branch matched the configured import platform.
        IImportMonitor monitor = GetImportMonitorInterface(configuration);



        // Test if a destination platform is set
        if (monitor == null)
        {
            // The message includes the configured platform value so an unsupported or unset
            // platform can be identified from the log.
            throw new CoreImportException( string.Format("{0} {1} {2}", mireza.Migration.Core.Resources.ErrorMigration, mireza.Migration.Core.Resources.ErrorNoImportPlatform, configuration.MigrationPlatformImport));
        }

        monitor.User = userConfiguration;

        // A dry run returns the monitor without PreProcess, so nothing is prepared on the
        // destination.
        if (!dryRun)
        {
            // Delegate users pass false here; all other user types pass true.
            bool notDelegate = (
                userConfiguration.ObjectType != UserType.ResourceDelegate
                );

            monitor.PreProcess(statistics, notDelegate, false);
        }

        return monitor;
    }

    /// <summary>
    /// Return an instance of an Interface for the import platorm
    /// </summary>
    /// <param name="configuration"></param>
    /// <returns></returns>
    private IImportMonitor GetImportMonitorInterface(Configuration configuration)
    {
        IImportMonitor monitor = null;

        // Checks run in this order, so a value matching both helper tests gets the Exchange
        // monitor.
        if (PlatformVersionHelper.IsExchangeWSImportPlatform(configuration.MigrationPlatformImport))
        {
            monitor = new ExchangeImportMonitor(configuration);
        }

        else if (PlatformVersionHelper.IsGoogleImportPlatform(configuration.MigrationPlatformImport))
        {
            monitor = new GMailImportMonitor(configuration);
        }
        else if (configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage)
        {
            monitor = new GCSImportMonitor(configuration);
        }
        else if (configuration.MigrationPlatformImport == MigrationPlatformImport.AzureStorage)
        {
            monitor = new AzureImportMonitor(configuration);
        }
        else if (configuration.MigrationPlatformImport == MigrationPlatformImport.AmazonStorage)
        {
            monitor = new AmazonImportMonitor(configuration);
        }
        return monitor;
    }
}
