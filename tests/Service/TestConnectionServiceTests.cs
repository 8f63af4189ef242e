using System.Diagnostics;
using System.Threading;
using System.Linq.Expressions;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using mireza.Migration.Core.OAuth.MicrosoftGraph;
using mireza.Migration.Core.SqlDatabase.Interfaces;
using mireza.Migration.ExchangeWS.PowerShell;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Localization;
using PoweredBy.TestConnectionService;
using PoweredBy.TestConnectionService.TestConnection;
using static Tests.Connectors.ImapConnectorTests;

namespace Tests.Service
{
    /// <summary>
    /// M5: the service's connection test for an IMAP source (042: TestConnectionFactory picks the
    /// generic IMAP test, which runs its steps on its own thread and fills the result the portal
    /// polls) against the Dovecot that .ci/run starts on 127.0.0.1 (IMAP_TEST_*).
    /// </summary>
    public class TestConnectionServiceTests
    {
        /// <summary>Texts are keys here; the IMAP test reads nothing else from its dependencies.</summary>
        internal sealed class KeyTexts : ILocalizationProvider
        {
            public string Get(string key) => key;
            public string GetFormat(string key, params object[] args) => key;
            public FieldInfo Get<TModel, TValue>(Expression<Func<TModel, TValue>> expression) => null;
            public Dictionary<string, string> GetAllResourceEntries(string resourceName) => new Dictionary<string, string>();
            public string GetLocalizedEnumField(Enum enumValue) => enumValue.ToString();
        }

        internal sealed class Dependencies : ITestConnectionDependencies
        {
            public IPlatformConnectionRepository PlatformConnectionRepository => null;
            public IConfigurationRepository ConfigurationRepository => null;
            public ILocalizationProvider LocalizationProvider { get; } = new KeyTexts();
            public IStorageLocationManager StorageLocationManager => null;
            public IConfigurationFilesManager ConfigurationFilesManager => null;
            public IProjectRepository ProjectRepository => null;
            public IMigrationItemRepository MigrationItemRepository => null;
            public IExchangePowershellUtil ExchangePowershellUtil => null;
            public ILicenseManager LicenseManager => null;
            public IMigrationUtil MigrationUtil => null;
            public IMicrosoftGraphTokenProvider MicrosoftGraphTokenProvider => null;
            public IConnectionFactory ConnectionFactory => null;
            public IRepositoryFactory RepositoryFactory => null;
        }

        /// <summary>Starts the source test as the service does and polls its result until it completes.</summary>
        private static List<TestStateResult> RunImapSourceTest(string password)
        {
            var test = new TestConnectionFactory(new Dependencies()).GetSourceTestingConnection(MigrationPlatformExport.Imap, 0);
            Assert.IsType<GenericImapTestConnection>(test);
            return Run(test, ImapConfiguration(password));
        }

        /// <summary>Runs a connection test until its result completes: the steps after the Redis row.</summary>
        internal static List<TestStateResult> Run(ITestConnection test, Configuration configuration)
        {
            test.Start(configuration, Guid.Empty);
            var clock = Stopwatch.StartNew();
            TestConnectionResult result;
            while (!(result = test.GetResult()).Completed)
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(90), "the connection test did not complete");
                Thread.Sleep(200);
            }

            // The Redis row comes first (the platform's cache); the rest are the platform's steps.
            return result.Results.Where(r => r.Title != "Redis").ToList();
        }

        [Fact]
        public void ImapSource_RightCredentials_StepSucceeds()
        {
            var steps = RunImapSourceTest(Password);

            var step = Assert.Single(steps);
            Assert.Equal(TestConnectionStatus.Success, step.Status);
        }

        [Fact]
        public void ImapSource_WrongPassword_StepFailsAndTheTestStillCompletes()
        {
            var steps = RunImapSourceTest(Password + "-wrong");

            var step = Assert.Single(steps);
            Assert.Equal(TestConnectionStatus.Error, step.Status);
        }
    }
}
