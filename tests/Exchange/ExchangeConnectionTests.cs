using MelveVia.Grpc.Common.Models.Enums;
using Microsoft.Extensions.DependencyInjection;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.OAuth.Microsoft;
using mireza.Migration.ExchangeWS.Credentials;
using mireza.Migration.ExchangeWS.ServiceResolver;
using PoweredBy.TestConnectionService;
using PoweredBy.TestConnectionService.TestConnection;
using Tests.Service;

namespace Tests.Exchange
{
    /// <summary>
    /// M5 for an Exchange / Office 365 source: the service's TestConnectionFactory picks the Exchange
    /// web-services test, which resolves the EWS service for the test user (direct EWS URL, signed in
    /// as the administrator) and opens the inbox, against the EWS stand-in under STANDIN_DATA_FOLDER.
    /// The stand-in knows the administrator's password (autodiscover.json) and answers another one
    /// with HTTP 401, as the service does. The EWS client's token manager factory is resolved as the
    /// worker's container registers it (DIRegistration).
    /// </summary>
    public class ExchangeConnectionTests : IDisposable
    {
        private const string Admin = "admin@corp.test";
        private const string AdminPassword = "ews-secret";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ews-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousStandIn = Environment.GetEnvironmentVariable("STANDIN_DATA_FOLDER");
        private readonly Autofac.IContainer _previousContainer = DIProvider.Container;
        private readonly IServiceProvider _previousProvider = DIProvider.ServiceProvider;

        public ExchangeConnectionTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "Exchange"));
            File.WriteAllText(Path.Combine(_folder, "Exchange", "autodiscover.json"),
                "{ \"" + Admin + "\": { \"Password\": \"" + AdminPassword + "\" } }");
            Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", _folder);
            DIProvider.Init(null, new ServiceCollection()
                .AddSingleton<IOAuthTokenGenerator, OAuthTokenGenerator>()
                .AddSingleton<IMicrosoftTokenManagerFactory, MicrosoftTokenManagerFactory>()
                .BuildServiceProvider());
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", _previousStandIn);
            DIProvider.Init(_previousContainer, _previousProvider);
        }

        /// <summary>Starts the source test as the service does and polls its result until it completes.</summary>
        private static List<TestStateResult> RunExchangeSourceTest(string adminPassword)
        {
            var configuration = new Configuration
            {
                ConfigurationName = "ews-m5",
                MigrationPlatform = MigrationPlatformExport.Exchange2016,
                ExchangeWsDirectEWSUrlExport = "https://ews.corp.test/EWS/Exchange.asmx",
                ExchangeWsCredentialMethodExport = ExchangeCredentialMethod.ImpersonateUsingAdministrativeUser,
                ExchangeWsAdminNameExport = Admin,
                ExchangeWsAdminPasswordExport = adminPassword,
                ExchangeWsTestUserNameExport = "anna",
                ExchangeWsDomainNameExport = "corp.test",
                ExchangeWsRetryCount = 1,
            };

            var test = new TestConnectionFactory(new TestConnectionServiceTests.Dependencies()).GetSourceTestingConnection(configuration.MigrationPlatform, 0);
            Assert.IsType<OfficeExportTestConnection>(test);

            return TestConnectionServiceTests.Run(test, configuration);
        }

        [Fact]
        public void ExchangeSource_RightPassword_BothStepsSucceed()
        {
            var steps = RunExchangeSourceTest(AdminPassword);

            Assert.Equal(2, steps.Count);
            Assert.All(steps, s => Assert.Equal(TestConnectionStatus.Success, s.Status));
        }

        [Fact]
        public void ExchangeSource_WrongPassword_BindingFailsAndTheTestStillCompletes()
        {
            var steps = RunExchangeSourceTest(AdminPassword + "-wrong");

            // The service is resolved without a call (direct URL); the inbox read is refused (401).
            Assert.Equal(2, steps.Count);
            Assert.Equal(TestConnectionStatus.Success, steps[0].Status);
            Assert.Equal(TestConnectionStatus.Error, steps[1].Status);
        }

        /// <summary>Answers every autodiscover request with the URL asked for.</summary>
        private sealed class EchoResolver : IEndpointResolver
        {
            public string ResolveEndpoint(string url, ExchangeServiceResolverMode mode, ExchangeServiceResolverArgs args) => url;

            public string ResolveEndpoint(string url, ExchangeServiceResolverMode mode, ExchangeServiceResolverArgs args,
                ref string authMethods, ref string userLegacyDn, ref string userDisplayName, ref string internalMailboxServer) => url;
        }

        /// <summary>Accepts only the given EWS URL.</summary>
        private sealed class OnlyUrlTester(string url) : IEndpointTester
        {
            public bool TestConnection(IAuthenticatedService service, ExchangeServiceResolverArgs args) => string.Equals(service.Url, url, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// With an autodiscover URL below a folder (026 ExchangeServiceResolver), the well-known EWS
        /// path is probed at the host root, and the same resolver finds it again for the next user
        /// (without the stored URL cache).
        /// </summary>
        [Fact]
        public void ExchangeSource_AutodiscoverFindsTheRootEwsUrlForEveryUser()
        {
            const string ews = "https://mail.corp.test/ews/exchange.asmx";
            var configuration = new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.Exchange2016,
                ExchangeWsAutoDiscoveryUrlExport = "https://mail.corp.test/autodiscover/autodiscover.xml",
                ExchangeWsCredentialMethodExport = ExchangeCredentialMethod.ImpersonateUsingAdministrativeUser,
                ExchangeWsAdminNameExport = Admin,
                ExchangeWsAdminPasswordExport = AdminPassword,
                ExchangeWsDomainNameExport = "corp.test",
            };
            var resolver = new ExchangeServiceResolver(configuration, new EchoResolver(), new OnlyUrlTester(ews));

            foreach (var user in new[] { "anna", "bert" })
            {
                var args = ExchangeServiceResolverArgs.FromConfigurationForUserExport(configuration,
                    new UserConfiguration(configuration) { ExportName = user, ImportName = user, ExportObjectType = UserType.User });
                args.UseServiceUrlCache = false;
                Assert.Equal(ews, resolver.ResolveService(args).Url, ignoreCase: true);
            }
        }
    }
}
