using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using Google.Apis.LocalStandIn;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common.Models.CoExistence;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models.MigrationReadiness;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.Domain.MigrationReadiness.Validators;
using Tests.Data;
using Tests.Google;

namespace Tests.Service
{
    /// <summary>
    /// M7 readiness scan and M12 Office co-existence: the portal stores the run, then asks the
    /// primary over the gRPC client (MigrationReadinessHelper.StartScan, OfficeCoExistenceController.Start);
    /// the started service runs it and writes its steps and result through the PostgreSQL repositories.
    /// </summary>
    public class ReadinessTests
    {
        private static RetryExecuterBase Retry() => new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));

        internal static IPrimaryMigrationServiceClient Primary(PostgreConnectionFactory database) =>
            new GrpcClientsFactory(new MasterRegistryRepositoryPostgre(database, Retry())).BuildPrimaryMigrationServiceClient();

        /// <summary>
        /// The portal's start of a scan (MigrationReadinessHelper.StartScan: the running scan stored,
        /// then the start sent to the primary over gRPC), waited for until the primary stores its end.
        /// </summary>
        internal static async Task<(MigrationReadinessEntry, List<MigrationReadinessProgressEntry>)> Scan(PostgreConnectionFactory database, Configuration configuration)
        {
            var stored = ToolsServiceTests.StoreConfiguration(database, configuration);
            var readiness = new MigrationReadinessRepositoryPostgre(database, Retry());
            readiness.Insert(new MigrationReadinessEntry { ConfigurationId = stored.ConfigurationId, ImportDomain = configuration.ImportDomain, Status = MigrationReadinessStatus.Running });

            await Primary(database).StartMigrationReadinessScan(new MigrationReadinessScanRequest
            {
                Id = Guid.NewGuid().ToString(), ConfigurationId = stored.ConfigurationId, CustomerId = stored.CustomerId, UserId = stored.UserId
            });
            var entry = readiness.Get(stored.ConfigurationId);
            for (var i = 0; i < 120 && entry.CompletedDate == null; i++)
            {
                await Task.Delay(1000);
                entry = readiness.Get(stored.ConfigurationId);
            }
            return (entry, readiness.GetProgress(stored.ConfigurationId).ToList());
        }

        /// <summary>
        /// M7: the scan of an IMAP to Amazon S3 configuration is queued on the primary, runs its
        /// settings checks (the domain items of these platforms are not read) and ends Ready or
        /// FoundErrors as its stored checks say, each check stored with its result.
        /// </summary>
        [Fact]
        public async Task Readiness_scan_started_over_grpc_stores_its_checks_and_its_result()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            using (var service = await MigrationServiceTests.RunningService.Start(database))
            {
                var configuration = new Configuration
                {
                    MigrationPlatform = MigrationPlatformExport.Imap, MigrationPlatformImport = MigrationPlatformImport.AmazonStorage,
                    ImapServerAddress = "127.0.0.1", AmazonStorageDomainNameImport = "fabrikam-m7.test"
                };
                var (entry, checks) = await Scan(database, configuration);
                Assert.True(entry.Status == MigrationReadinessStatus.Ready || entry.Status == MigrationReadinessStatus.FoundErrors, entry.Status + "\n" + service.Log());
                Assert.NotEmpty(checks);
                Assert.DoesNotContain(checks, c => c.Status == TestStatus.Progress);
                Assert.Equal(entry.Status == MigrationReadinessStatus.FoundErrors, checks.Any(c => c.Status == TestStatus.Failed));
                Assert.Equal("fabrikam-m7.test", entry.ImportDomain);
            }
        }

        /// <summary>
        /// M12: a co-existence run of an Exchange to Office 365 configuration is queued on the
        /// primary, prepares the configuration and stops at its licence step (the project holds no
        /// licence: the check stays in force), each step and the failed run stored.
        /// </summary>
        [Fact]
        public async Task Office_coexistence_started_over_grpc_stores_its_steps_and_stops_at_the_licence_check()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            using (var service = await MigrationServiceTests.RunningService.Start(database))
            {
                var configuration = new Configuration
                {
                    MigrationPlatform = MigrationPlatformExport.Exchange, MigrationPlatformImport = MigrationPlatformImport.Office365,
                    ExchangeWsDomainNameExport = "contoso-m12.test", ExchangeWsDomainName = "fabrikam-m12.test"
                };
                var stored = ToolsServiceTests.StoreConfiguration(database, configuration);
                var coExistence = new OfficeCoExistenceRepositoryPostgre(database, Retry());
                var id = "m12-" + stored.ConfigurationId.ToString("N");
                coExistence.Create(id, "contoso-m12.test", "fabrikam-m12.test");

                await Primary(database).StartOfficeCoExistenceProcess(new StartOfficeCoExistence
                {
                    Id = id, ConfigurationId = stored.ConfigurationId, CustomerId = stored.CustomerId, ProjectId = stored.ProjectId, UserId = stored.UserId
                });
                var run = coExistence.GetById(id);
                for (var i = 0; i < 90 && run.CompletedOn == null; i++)
                {
                    await Task.Delay(1000);
                    run = coExistence.GetById(id);
                }

                var steps = coExistence.GetProgress(id).Select(s => (s.Step, s.Status)).ToList();
                Assert.True(run.Status == OfficeCoExistenceStatus.Failed, run.Status + " " + string.Join(", ", steps) + "\n" + service.Log());
                Assert.Equal(new[]
                {
                    (OfficeCoExistenceProgressStep.Prepare, OfficeCoExistenceProgressStepStatus.Finished),
                    (OfficeCoExistenceProgressStep.License, OfficeCoExistenceProgressStepStatus.Failed)
                }, steps);
                Assert.Equal(("contoso-m12.test", "fabrikam-m12.test"), (run.SourceDomain, run.DestinationDomain));
            }
        }
    }

    /// <summary>
    /// M7 Drive readiness: the scan of a Google Workspace to Google Workspace documents migration (the
    /// Google stand-in of GoogleWorkerTests, its folder named to the service by GOOGLE_STANDIN_ROOT)
    /// reads the users and groups of both domains and runs the Drive readiness checks, each stored.
    /// </summary>
    [Collection("Google stand-in")]
    public class DriveReadinessTests
    {
        /// <summary>A Google Workspace to Google Workspace documents migration on the stand-in (in the folder): the
        /// source of GoogleWorkerTests.GoogleSource, and the target domain target.test with the accounts ann and admin,
        /// signed in by a service account with the same P12 key (also the desktop console's Drive readiness test's).</summary>
        internal static Configuration GoogleDocumentsMigration(string folder)
        {
            var configuration = GoogleWorkerTests.GmailTarget(GoogleWorkerTests.GoogleSource(folder, "ann@source.test"), folder, "ann@target.test");
            configuration.MigrationType = mireza.Migration.Core.Enums.MigrationType.Documents;
            return configuration;
        }

        /// <summary>The scan's user list checks (DriveReadinessValidationRules) match the configured users to the users the
        /// domains list ignoring letter case: a user the directory lists with a capital is neither missing nor extra.</summary>
        [Fact]
        public void Drive_readiness_user_list_checks_ignore_letter_case()
        {
            var configuration = new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.GoogleAppsMigration, GoogleExportDomain = "source.test",
                MigrationPlatformImport = MigrationPlatformImport.GoogleApps, GMailDomain = "target.test"
            };
            configuration.UserConfigurations.Add(new UserConfiguration(configuration) { ExportName = "ann", ImportName = "ann" });
            var rules = new mireza.Migration.Google.DriveReadiness.DriveReadinessValidationRules(configuration, null);

            Assert.True(rules.CheckUserList(new HashSet<string> { "Ann@source.test" }).Success);
            Assert.True(rules.CheckExtraUserListEntries(new HashSet<string> { "Ann@target.test" }).Success);
        }

        [Fact]
        public async Task Drive_readiness_checks_of_a_google_documents_migration_are_stored_with_the_scan()
        {
            var folder = Path.Combine(Path.GetTempPath(), "drive-m7-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var configuration = GoogleDocumentsMigration(folder);
                var database = StatsProcessorTests.NewMainDatabase();
                using (var service = await MigrationServiceTests.RunningService.Start(database, new Dictionary<string, string> { ["GOOGLE_STANDIN_ROOT"] = LocalStandInSettings.Root }))
                {
                    var (entry, checks) = await ReadinessTests.Scan(database, configuration);

                    var log = entry.Status + ": " + string.Join("; ", checks.Select(c => $"{c.ValidatorType} {c.Status} {c.Title} {c.Message}")) + "\n" + service.Log();
                    Assert.True(entry.Status == MigrationReadinessStatus.Ready || entry.Status == MigrationReadinessStatus.FoundErrors, log);
                    Assert.True(checks.Count(c => c.ValidatorType == (int)ValidatorType.ItemsObtain && c.Status == TestStatus.Success) == 2, log);
                    Assert.True(checks.Count(c => c.ValidatorType == (int)ValidatorType.GoogleDrive) == 10, log);
                    Assert.DoesNotContain(checks, c => c.Status == TestStatus.Progress);
                }
            }
            finally
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }
}
