using System.Text.RegularExpressions;
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.StorageLocationManager;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.DbManager.Postgre;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.MasterService.Utils;
using Tests.Data;
using Tests.Programs;

namespace Tests.Service
{
    /// <summary>
    /// M9: the portal asks the primary for the report of a running migration (gRPC
    /// GenerateReportProcessingMigration); the primary's ReportManager starts the results generator
    /// (078 ReportLauncher.exe, from the folder its registry setting names) on the migration's
    /// statistics in the platform's PostgreSQL database and stores the zipped report, which the
    /// portal downloads (ConfigurationReportRepositoryPostgre.GetTotalReport; one user's report:
    /// GetIndividualReport). The failure-items
    /// report (GenerateFailureItemsReport) reads the migration's failed item results there as CSV.
    /// </summary>
    public class ReportsTests
    {
        /// <summary>The text of the summary report ("...-agencyreport.html") in a stored report zip.</summary>
        private static string SummaryText(byte[] zipData, MigrationServiceTests.RunningService service)
        {
            string summary = null;
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(new MemoryStream(zipData)))
            {
                foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in zip)
                {
                    if (entry.Name.EndsWith("-agencyreport.html"))
                    {
                        using (var reader = new StreamReader(zip.GetInputStream(entry))) summary = reader.ReadToEnd();
                    }
                }
            }
            Assert.True(summary != null, "no summary report in the zip\n" + service.Log());
            return Regex.Replace(Regex.Replace(summary, "<[^>]+>", " "), @"\s+", " ");
        }

        private static RetryExecuterBase Retry() => new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));

        [Fact]
        public async Task TotalReportOfARunningMigrationNamesItsCompletedUsersWithTheirCounts()
        {
            // An IMAP host that accepts and never answers keeps the migration's one worker running.
            var silentImap = new MigrationFlowTests.SilentImapHost();
            var database = StatsProcessorTests.NewMainDatabase();
            var id = Guid.NewGuid();
            var running = "m9-" + id.ToString("N").Substring(0, 8) + "@target.test";
            try
            {
                var registry = MigrationFlowTests.RegistryOfProgramFolders(("FileCrawlerPath", "Worker", "mireza.MigrationWorker.exe"),
                    ("ResultsGeneratorPath", "ReportLauncher", "ReportLauncher.exe"));
                var environment = new Dictionary<string, string> { ["MONO_REGISTRY_PATH"] = registry };

                using (var service = await MigrationServiceTests.RunningService.Start(database, environment))
                {
                    var configuration = new Configuration
                    {
                        ApplicationName = id.ToString(), ConfigurationName = "service-m9",
                        MigrationPlatform = MigrationPlatformExport.Imap, MigrationPlatformImport = MigrationPlatformImport.AmazonStorage,
                        ImapServerAddress = "127.0.0.1", ImapServerPort = silentImap.Port, ImapSSL = false,
                        ImapAuthentication = ImapAuthentication.UserCredentials, ImapTestName = "m9", ImapTestPassword = "m9",
                        AmazonStorageAccessKeyImport = "S3RVER", AmazonStorageSecretKeyImport = "S3RVER", AmazonStorageBucketRegionImport = "eu-west-1",
                        AmazonStorageBucketNameImport = "service-m9-" + id.ToString("N").Substring(0, 8),
                        AmazonStorageDomainNameImport = "d" + id.ToString("N").Substring(0, 8) + ".test",
                    };
                    configuration.UserConfigurations.Add(new UserConfiguration(configuration)
                    {
                        ObjectType = UserType.Mailbox, ExportName = "m9", ImportName = running, Password = "m9", ProcessUser = true, ProcessMail = true,
                    });
                    var data = new StartMigrationData
                    {
                        CustomerId = Guid.NewGuid(), ProjectId = Guid.NewGuid(), UserId = Guid.NewGuid(), UserName = "service-m9",
                        ApplicationName = id.ToString(), RootId = id.ToString(), ConfigurationName = configuration.ConfigurationName,
                        SerializedConfigurationData = ConfigurationUtils.SerializeConfiguration(configuration, id), SerializedFilesData = "{}",
                    };
                    new MigrationProcessInternalRepositoryPostgre(database, Retry()).Insert(id.ToString(), ConfigurationPreprocessor.TransformIn(data, id.ToString()));
                    // The portal's project and configuration rows (the failure-items report reads the configuration).
                    new ProjectRepositoryPostgre(database, Retry()).Insert(new ProjectEntry { Id = data.ProjectId, CustomerId = data.CustomerId, CreatedOn = DateTime.UtcNow, CreatedBy = data.UserId, Domain = configuration.AmazonStorageDomainNameImport });
                    new ConfigurationRepositoryPostgre(database, Retry()).Insert(new ConfigurationEntry { Id = id, ProjectId = data.ProjectId, Name = "service-m9", Configuration = data.SerializedConfigurationData }, data.UserId);
                    // The migration's databases on the platform's server, as the primary creates them.
                    var saved = MigrationFlowTests.CreateMigrationDatabases(database, data, id);
                    // Two users that an earlier run of this migration completed, in its statistics.
                    foreach (var (user, exported) in new[] { ("alice@m9.test", 3), ("bob@m9.test", 5) })
                    {
                        var stats = new UserStatistics(saved, true) { UserId = user };
                        stats.TotalExportSuccess = exported;
                        stats.TotalImportSuccess = exported;
                        stats.UpdateStatus("Migration completed", MigrationState.Success);
                    }
                    // ... and one with an e-mail exported and nothing imported yet, counted in the run's totals.
                    new UserStatistics(saved, true) { UserId = "carol@m9.test" }.EmailExportSuccess++;
                    new TotalStatistics(saved, DbAccessFactory.Create(saved, typeof(TotalStatistics), "1", true, true, false)).IncrementEmailExportSuccess();
                    // ... and an item of alice that failed, in the migration's shared results table.
                    DbAccessFactory.Create(saved, typeof(ItemResultExport), "1", true, true, false).Save(new ItemResultExport
                        { UserId = "alice@m9.test", Id = "m9-mail-1", Code = ItemResult.RESULT_FAILURE, Reason = "m9 item refused" });

                    var primary = new GrpcClientsFactory(new MasterRegistryRepositoryPostgre(database, Retry())).BuildPrimaryMigrationServiceClient();
                    Assert.True(await primary.Start(new StartMigrationRequest { MigrationId = id.ToString() }));
                    // The secondary runs the user's worker: the migration is processing.
                    var worker = false;
                    for (var i = 0; i < 90 && !worker; i++)
                    {
                        await Task.Delay(1000);
                        worker = Directory.GetDirectories("/proc").Where(d => Path.GetFileName(d).All(char.IsDigit)).Any(d =>
                        {
                            try { return File.ReadAllText(Path.Combine(d, "cmdline")).Contains(running); }
                            catch (Exception) { return false; }
                        });
                    }
                    Assert.True(worker, service.Log());

                    await primary.GenerateReportProcessingMigration(id.ToString(), null);
                    var reports = new ConfigurationReportRepositoryPostgre(database, Retry());
                    var report = reports.GetTotalReport(id);
                    for (var i = 0; i < 120 && report == null; i++)
                    {
                        await Task.Delay(1000);
                        report = reports.GetTotalReport(id);
                    }
                    Assert.True(report != null, service.Log());

                    // The stored zip holds the summary report of the run (the users' overview rows).
                    var text = SummaryText(report.ReportData, service);
                    Assert.Contains("alice@m9.test Migration completed 3 3 0 0", text);
                    Assert.Contains("bob@m9.test Migration completed 5 5 0 0", text);
                    Assert.DoesNotContain(running, text);
                    // The run's export and import rates (items per second; the summary's two rows after the sizes): one e-mail exported, none imported.
                    Assert.Matches(@"Working Directory (?!0 )\S+ Domain Admin User 0 ", text);

                    // The one-user report (the portal's report of one item): the zip holds that user's report (from users/).
                    await primary.GenerateReportProcessingMigration(id.ToString(), "alice@m9.test");
                    var single = reports.GetIndividualReport(id, "alice@m9.test");
                    for (var i = 0; i < 120 && single == null; i++)
                    {
                        await Task.Delay(1000);
                        single = reports.GetIndividualReport(id, "alice@m9.test");
                    }
                    Assert.True(single != null, service.Log());
                    using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(new MemoryStream(single.ReportData)))
                    {
                        var names = zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name).ToList();
                        Assert.True(names.Contains("alice@m9.test-userreport.html"), string.Join(", ", names));
                        Assert.DoesNotContain(names, n => n.Contains("bob@m9.test"));
                    }

                    // The failure-items report (the portal's GenerateFailureItemsReport): the failed items of every user as CSV.
                    await primary.GenerateFailureItemsReport(id.ToString(), null);
                    var failures = reports.GetFailureItemsTotalReport(id);
                    for (var i = 0; i < 60 && failures == null; i++)
                    {
                        await Task.Delay(1000);
                        failures = reports.GetFailureItemsTotalReport(id);
                    }
                    Assert.True(failures != null, service.Log());
                    string failedCsv = null;
                    using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(new MemoryStream(failures.ReportData)))
                    {
                        var entry = zip.GetEntry("ItemResultExport-.csv");
                        Assert.True(entry != null, string.Join(", ", zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name)));
                        using (var reader = new StreamReader(zip.GetInputStream(entry))) failedCsv = reader.ReadToEnd();
                    }
                    Assert.Contains("\"m9-mail-1\",\"m9 item refused\"", failedCsv);
                    Assert.Contains("alice@m9.test", failedCsv);
                    // Each value under its header: Id, Reason, FilePath (an item result has none), UserId.
                    Assert.Contains("\"m9-mail-1\",\"m9 item refused\",\"\",\"alice@m9.test\"", failedCsv);

                    await primary.StopMigrationItem(new ItemToMigrate { MigrationProcessId = id.ToString(), Id = running });
                }
            }
            finally
            {
                silentImap.Dispose();
            }
        }
    }
}
