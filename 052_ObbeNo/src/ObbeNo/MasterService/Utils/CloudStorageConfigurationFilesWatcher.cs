/*
 * Keeps cloud storage in step with migration configurations through a background loop. Start
 * queues Run on the thread pool. Run first clears each customer's storage service cache, then
 * every 15 minutes collects the configurations changed since the previous pass. Each one is
 * rebuilt with its customer id and mapped user configurations and handed to the dispatcher.
 * lastEditedDateTime is the only state carried from one pass to the next, and Dispose cancels the
 * shared token, which stops the loop between items or during the wait.
 */
using mireza.Migration.Core;
using NLog;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.UsersExport;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.Models;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PoweredBy.MasterService.Utils;

public class CloudStorageConfigurationFilesWatcher : ICloudStorageConfigurationFilesWatcher, IDisposable
{
    private readonly IConfigurationRepository configurationRepository;
    private readonly IMigrationItemRepository migrationItemRepository;
    private readonly ICloudStorageFilesDispatcher dispatcher;
    private readonly ICustomerRepository customerRepository;
    /// <summary>
    /// One token source for the watcher's whole lifetime: Start passes it to Task.Run, and the
    /// loops check it between items.
    /// </summary>
    private readonly CancellationTokenSource cancellationTokenSource;
    /// <summary>
    /// Lower bound for the next change query, in local time. It starts at construction, so the
    /// first pass picks up only configurations changed after the watcher was created.
    /// </summary>
    private DateTime lastEditedDateTime;
    private static readonly Logger logger = LogManager.GetLogger("MigrationsStorage");

    public CloudStorageConfigurationFilesWatcher(
        IConfigurationRepository configurationRepository,
        IMigrationItemRepository migrationItemRepository,
        ICloudStorageFilesDispatcher dispatcher,
        ICustomerRepository customerRepository)
    {
        this.configurationRepository =
            configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        this.migrationItemRepository =
            migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        this.customerRepository = customerRepository ?? throw new ArgumentNullException(nameof(customerRepository));
        this.cancellationTokenSource = new CancellationTokenSource();
        this.lastEditedDateTime = DateTime.Now;
    }

    public void Start()
    {
#pragma warning disable CS4014
        // Intended. Keep on running until Dispose will be called.
        try
        {
            // The task is not awaited, so the loop runs on its own and Start returns at once;
            // these catches see only exceptions thrown while the task is being queued.
            Task.Run(this.Run, this.cancellationTokenSource.Token);
        }
        catch (TaskCanceledException e)
        {
            logger.Debug(e);
        }
        catch (Exception e)
        {
            logger.Error(e);
        }

#pragma warning restore CS4014
    }

    public void Dispose()
    {
        // Does not wait for Run to finish; a pass in progress stops at its next cancellation
        // check.
        this.cancellationTokenSource.Cancel();
    }

    private void EnsureFilesSynchronized()
    {
        try
        {
            // A try around each customer keeps one failed cache clear from stopping the rest; the
            // outer catch covers a failure of GetAll itself.
            foreach (var customerEntry in this.customerRepository.GetAll())
            {
                if (this.cancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }

                try
                {
                    dispatcher.ClearStorageServiceCache(customerEntry.Id);
                }
                catch (Exception e)
                {
                    logger.Warn(e, "Failed to sync the storage for the customer: {0}", customerEntry.Id);
                }
            }
        }
        catch (Exception e)
        {
            logger.Error(e);
        }
    }

    private void BroadcastChangedConfigurations()
    {
        // Taken before the query, so a configuration edited while this pass runs has a later
        // timestamp and is picked up again on the next pass.
        var dt = DateTime.Now;
        try
        {
            // Example: if the previous pass began at time T and this one at T+15 min, entries
            // changed since T are fetched and lastEditedDateTime becomes T+15 min.
            var configurationEntries = configurationRepository
                .GetConfigurationChangedFrom(lastEditedDateTime);

            foreach (var configurationEntry in configurationEntries)
            {
                if (this.cancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }

                logger.Debug("Changed configuration {0}, {1}, {2}", configurationEntry.Id, configurationEntry.Name,
                    lastEditedDateTime);

                // Each configuration is built and dispatched in its own try, so a bad entry is
                // logged with its id and the others are still sent.
                try
                {
                var cloudStorageDispatchParameters = new CloudStorageDispatchParameters()
                {
                    Configuration =
                        ConfigurationUtils.DeserializeConfiguration(configurationEntry.Configuration,
                            configurationEntry.Id, false),

                    ConfigurationName = configurationEntry.Name,
                    ParentConfigurationName = configurationEntry.ParentConfigurationName,
                    DomainName = configurationEntry.Domain,
                    DispatchType = DispatchFilesType.RegularConfiguration
                };

                //Try to load the user mapping items
                cloudStorageDispatchParameters.Configuration.CustomerId = configurationEntry.CustomerId;

                //Make sure the application name is also the id of the configuration since this is needed for the dispatcher
                cloudStorageDispatchParameters.Configuration.ApplicationName = configurationEntry.Id.ToString();
                // Attaches one user configuration for each migration item stored under this
                // configuration id, mapped against the deserialized configuration.
                cloudStorageDispatchParameters.Configuration.UserConfigurations = this.migrationItemRepository
                    .GetByConfigurationId(configurationEntry.Id).Select(e =>
                        UserManager.MapUserConfiguration(cloudStorageDispatchParameters.Configuration, e)).ToList();


                //Send it to the dispatcher
                dispatcher.DispatchConfigurationFile(cloudStorageDispatchParameters);
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Failed to dispatch the configuration: {0}", configurationEntry.Id);
                }
            }
        }
        catch (Exception e)
        {
            logger.Error(e);
        }
        finally
        {
            // Advanced even when the query or a dispatch failed, so entries from this window are
            // not retried unless they change again.
            lastEditedDateTime = dt;
        }
    }

    private void Run()
    {
        // Cache clearing runs once per Start, before the first broadcast.
        EnsureFilesSynchronized();
        while (!this.cancellationTokenSource.IsCancellationRequested)
        {
            BroadcastChangedConfigurations();
            // Cancelling during the wait makes Wait throw, which ends Run; otherwise the loop
            // condition stops the loop after the current pass.
            Task.Delay(TimeSpan.FromMinutes(15), this.cancellationTokenSource.Token).Wait();
        }
    }
}
