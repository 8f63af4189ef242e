/*
 * Builds and starts this endpoint's bus. CreateBus puts together one BusConfiguration from the
 * constructor's fields and lets an optional callback adjust it, then creates and starts the bus.
 * It then launches a background version update without awaiting it. That update uses the same
 * Autofac container to resolve its retry helper, and AddAssembly widens the scanned assemblies, so
 * it must run before CreateBus.
 */
using NServiceBus;
using System;
using System.Configuration;
using System.Data;
using System.Resources;
using System.Threading.Tasks;
using Autofac;
using System.Reflection;
using PoweredBy.Common.Extensions;
using PoweredBy.Common.Models;
using System.Data.SqlClient;
using mireza.Common;
using NLog;
using System.Data.Common;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class BusFactory
    {
        private readonly IContainer _container;
        private static readonly Logger _logger = LogManager.GetLogger("NServiceBus");
        private readonly string _endpoint;
        private readonly IIncludesBuilder _includesBuilder;
        /// <summary>
        /// How many seconds subscription lookups stay cached (60 by default), so subscription
        /// changes can take up to that long to be seen here.
        /// </summary>
        private readonly int _cacheSubscriptionSeconds = 60;

        public BusFactory(string endpoint, IContainer container, int cacheSubscriptionSeconds = 60)
        {
            _endpoint = endpoint;
            _container = container;
            _cacheSubscriptionSeconds = cacheSubscriptionSeconds;
            // Scanning covers assemblies whose names start with these prefixes, plus any added
            // later through AddAssembly.
            _includesBuilder = AllAssemblies.Matching("ObbeNo.").And("MigrationQueueManagement.").And("MigrationInterface.NServiceBus");

        }

        public IBus CreateBus(Action<BusConfiguration> configurator = null)
        {
            var busConfiguration = new BusConfiguration();
            busConfiguration.EndpointName(_endpoint);
            busConfiguration.UseSerialization<JsonSerializer>();
            busConfiguration.UsePersistence<NHibernatePersistence, global::NServiceBus.Persistence.StorageType.Subscriptions>()
                .EnableCachingForSubscriptionStorage(TimeSpan.FromSeconds(_cacheSubscriptionSeconds));
            // Timeouts live only in memory, so timeouts still pending at shutdown do not survive a
            // restart.
            busConfiguration.UsePersistence<InMemoryPersistence, global::NServiceBus.Persistence.StorageType.Timeouts>();
            busConfiguration.EnableInstallers();
            busConfiguration.AssembliesToScan(_includesBuilder);
            busConfiguration.Pipeline.Register<OutdatedBehavior.PipelineRegistration>();

            global::NServiceBus.Logging.LogManager.Use<NLogFactory>();

            busConfiguration.RegisterComponents(cc =>
            {
                cc.ConfigureComponent<LoggingMutator>(DependencyLifecycle.SingleInstance);
            });


            if (_container != null)
            {
                busConfiguration.UseContainer<AutofacBuilder>(
                    customizations =>
                    {
                        customizations.ExistingLifetimeScope(_container);
                    });
            }

            var rm = new ResourceManager($"{Assembly.GetExecutingAssembly().GetName().Name}", Assembly.GetExecutingAssembly());
            busConfiguration.License(rm.GetString("mireza.Migration.Core.Resources.License.xml"));

            busConfiguration.CustomConfigurationSource(new BusConfigurationSource());

            // The callback runs after every default above, so it can override them, but the
            // 10-minute transaction timeout set next wins over any timeout it sets.
            if (configurator != null)
            {
                configurator(busConfiguration);
            }
            busConfiguration.Transactions().DefaultTimeout(TimeSpan.FromMinutes(10));
            // Startup the server
            var bus = Bus.Create(busConfiguration).Start();
            UpdateSystemVersionAsync().NoWaiting();
            return bus;
        }

        public void AddAssembly(string assembly)
        {
            _includesBuilder.And(assembly);
        }

        private async Task UpdateSystemVersionAsync()
        {
            await Task.Delay(10 * 1000);
            var cfg = ServiceBusConfiguration.GetConfiguration();
            // Only a node whose service bus configuration has RunMaster set writes the version; a
            // null configuration skips the write.
            if (cfg != null && cfg.RunMaster)
            {
                var connectionString = ConfigurationManager.ConnectionStrings["queueconnectionstring"].ConnectionString;
                using (var con = new SqlConnection(connectionString))
                {
                    try
                    {
                        var retryExecuter = _container.Resolve<IRetryExecuter>();
                        await con.OpenAsync();
                        var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        var cmd = new SqlCommand("__addOrUpdateSystemConfig", con);
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter
                        {
                            ParameterName = "@version",
                            Value = version
                        });
                        // The retry helper runs the stored procedure with the assembly version,
                        // for example 2.5.0.0. A DbException from opening or from the retried call
                        // is logged and ends the task.
                        await retryExecuter.Execute(() => cmd.ExecuteNonQueryAsync(), "__addOrUpdateSystemConfig");
                    }
                    catch (DbException ex)
                    {
                        _logger.Error(ex, "Add/Update Version was failed!! ");
                    }
                }
            }
        }
    }
}
