using Xunit;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.FileSystem;
using mireza.Migration.Core.EnvironmentScan.Statistics;
using mireza.Migration.Core.EnvironmentScan.Statistics.Mail;
using mireza.Migration.Core.EnvironmentScan.Validation;
using mireza.Migration.Report.EnvironmentScan;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using Tests.Connectors;

namespace Tests.Programs
{
    /// <summary>Jobs S1/S2: the environment scanner (041 EnvironmentScanProcess.exe) reads its options
    /// as JSON from the "Options" variable and dispatches the scan.</summary>
    public class ScannerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "scan-" + Guid.NewGuid().ToString("N"));

        public ScannerTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>A malformed Options value is logged and the process ends normally (Program
        /// catches every failure), without an unhandled exception.</summary>
        [Fact]
        public void Malformed_options_end_the_process_without_a_crash()
        {
            var exe = ProgramProcess.Find("Scanner", "EnvironmentScanProcess.exe");
            var (exitCode, output) = ProgramProcess.Run(exe, string.Empty,
                new Dictionary<string, string> { ["Options"] = "{ \"ConfigurationPath\": " });
            Assert.True(exitCode == 0, $"exit {exitCode}: {output}");
            Assert.DoesNotContain("Unhandled Exception", output);
        }

        /// <summary>S2: a file-system source of two folders and three files is scanned through
        /// ScanDispatcher's file scan in the scanner process, then the service's report step (052
        /// EnvironmentScanProcessMonitor: statistics aggregator, report generator) writes the HTML
        /// report into the output folder, with the user's row and its counts.</summary>
        [Fact]
        public void File_scan_of_a_folder_writes_the_report_with_the_users_counts()
        {
            var source = Path.Combine(_dir, "source", "alice");
            Directory.CreateDirectory(Path.Combine(source, "Projects"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "first file");
            File.WriteAllText(Path.Combine(source, "b.txt"), "second file");
            File.WriteAllText(Path.Combine(source, "Projects", "c.txt"), "third file");
            var output = Path.Combine(_dir, "out");
            Directory.CreateDirectory(output);

            var configuration = new Configuration
            {
                ApplicationName = "scan-" + Guid.NewGuid().ToString("N").Substring(0, 8),
                MigrationPlatform = MigrationPlatformExport.FileSystem,
                // the document rules of a real configuration: a date range and the file types to take
                DocumentsFromDate = new DateTime(2000, 1, 1),
                DocumentsToDate = DateTime.Now.AddDays(1),
                DocumentsFolderExtensions = new List<string> { "text/plain" }
            };
            var configFile = Path.Combine(_dir, "scan.xml");
            configuration.Save(configFile);
            configuration.InitStorageContext();

            // As the monitor starts a scan: the aggregator of the scan's statistics, cleared.
            var aggregator = new EnvironmentStatisticsAggregatorFactory(new DbAccessCreator()).CreateStatisticsAgregator(
                configuration, EnvironmentScanReportType.FileSystem, ScanSourceOption.File);
            aggregator.Clear();

            var options = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                ConfigurationPath = configFile,
                // as 052 EnvironmentScanProcessMonitor starts it: one item per process
                Options = new
                {
                    ScanSourceOption = "File",
                    ReportType = "FileSystem",
                    OutputFolderPath = output,
                    ItemToScan = new { ItemKey = Guid.NewGuid(), Folder = source, ExportUserName = "alice", ImportUserName = "alice@example.test", ScanFiles = true }
                }
            });

            var exe = ProgramProcess.Find("Scanner", "EnvironmentScanProcess.exe");
            var (exitCode, log) = ProgramProcess.Run(exe, string.Empty, new Dictionary<string, string> { ["Options"] = options });
            Assert.True(exitCode == 0, $"exit {exitCode}: {log}");

            // As the monitor ends it, once the processes have exited: the report of the scan's items.
            var reportOptions = new FileSystemScanEnvironmentOptions { OutputFolderPath = output, ScanSourceOption = ScanSourceOption.File };
            reportOptions.ItemsToScan.Add(new ItemToScan { ExportUserName = "alice", Folder = source });
            new EnvironmentScanReportGeneratorFactory(new HtmlMailReportWriter(), new HtmlFileReportWriterFactory(), new DbAccessCreator(), new CsvMailReportWriter())
                .CreateScanReportGenerator(aggregator, configuration, reportOptions)
                .GenerateFileReport(reportOptions);

            var report = Path.Combine(output, "EnvironmentScanReport.html");
            Assert.True(File.Exists(report), $"no report in {output}: {string.Join(", ", Directory.GetFiles(output))} {log}");
            // The user's row shows its files (3) and folders (2: the root and Projects), and so does
            // the summary that the aggregator reads from the scan's statistics.
            var html = File.ReadAllText(report);
            Assert.Matches(@"<td>alice</td>\s*<td>[^<]*</td>\s*<td>3</td>\s*<td>2</td>", html);
            Assert.Contains($"<strong>{Resources.HtmlReportTotalFileCountLabel}</strong></td><td>3</td>", html);
            Assert.Contains($"<strong>{Resources.HtmlReportFolderCountLabel}</strong></td><td>2</td>", html);
        }

        /// <summary>S2 Google Drive: the file scan of a user's Drive folder that is not there fails for
        /// that user, and the user's report row (appended by the scanner for the service's report
        /// step) says so, not "No Data".</summary>
        [Fact]
        public void Drive_scan_of_a_missing_folder_writes_the_users_row_as_failed()
        {
            var output = Path.Combine(_dir, "out");
            Directory.CreateDirectory(output);
            // the Workspace accounts as the Google stand-in keeps them (its admin/users folder)
            var users = Directory.CreateDirectory(Path.Combine(_dir, "google", "admin", "users")).FullName;
            foreach (var account in new[] { "admin@source.test", "ann@source.test" })
            {
                File.WriteAllText(Path.Combine(users, account + ".json"), Newtonsoft.Json.JsonConvert.SerializeObject(new { id = account, primaryEmail = account, isAdmin = account.StartsWith("admin"), customerId = "Csource" }));
            }
            var key = Path.Combine(_dir, "migrator.p12");
            File.WriteAllBytes(key, Tests.Google.GoogleWorkerTests.SelfSignedPfx("migrator"));
            var configuration = new Configuration
            {
                ApplicationName = "scan-" + Guid.NewGuid().ToString("N").Substring(0, 8),
                MigrationPlatform = MigrationPlatformExport.GoogleAppsMigration,
                GoogleExportDomain = "source.test",
                GoogleExportAdminName = "admin@source.test",
                ExportGoogleServiceAccountEmail = "migrator@source.iam.test",
                GoogleExportAuthenticationMethod = GoogleAuthenticationMethod.Certificate,
                ExportGoogleCertificatePath = key,
                ExportGoogleJsonPath = string.Empty,
            };
            var configFile = Path.Combine(_dir, "drive-scan.xml");
            configuration.Save(configFile);

            var options = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                ConfigurationPath = configFile,
                Options = new
                {
                    ScanSourceOption = "File",
                    ReportType = "Google",
                    OutputFolderPath = output,
                    ItemToScan = new { ItemKey = Guid.NewGuid(), Folder = "no-such-folder", ExportUserName = "ann@source.test", ExportType = "User", ImportUserName = "ann@target.test", ScanFiles = true }
                }
            });
            var (exitCode, log) = ProgramProcess.Run(ProgramProcess.Find("Scanner", "EnvironmentScanProcess.exe"), string.Empty,
                new Dictionary<string, string> { ["Options"] = options, ["GOOGLE_STANDIN_ROOT"] = Path.Combine(_dir, "google") });
            Assert.True(exitCode == 0, $"exit {exitCode}: {log}");

            var rows = File.ReadAllText(Assert.Single(Directory.GetFiles(output, configuration.ApplicationName + "_*")));
            Assert.Matches(@"<td>ann@source.test</td>(\s*<td>[^<]*</td>)*?\s*<td>Failed</td>", rows);
        }

        /// <summary>An Exchange-destination scan runs the path validator on every item; an item of
        /// another import type (here "Migrate") has no path limitations, and the scanner's loop over
        /// them must get an empty list, not null.</summary>
        [Fact]
        public void Path_validator_gives_an_item_of_another_import_type_no_limitations()
        {
            var item = new ReportItemBase(EnvironmentScanReportType.FileSystem) { ImportType = "Migrate", ItemName = "a.txt" };

            Assert.Empty(new PathScanItemValidator(new Configuration()).Validate(item));
        }

        /// <summary>S1: a mail scan of an IMAP folder of three messages (the local Dovecot) runs
        /// ScanDispatcher -> MailScanOrchestratorFactory -> IMAP discovery and stores the user's
        /// statistics row, which the service's report step reads, with the message count.</summary>
        [Fact]
        public void Mail_scan_of_an_imap_folder_stores_the_users_message_count()
        {
            var folderName = "S1-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var client = new ImapClient())
            {
                client.Connect("127.0.0.1", ImapConnectorTests.Port, SecureSocketOptions.None);
                client.Authenticate(ImapConnectorTests.User, ImapConnectorTests.Password);
                var folder = client.GetFolder(client.PersonalNamespaces[0]).Create(folderName, true);
                for (var i = 0; i < 3; i++)
                {
                    var message = new MimeMessage { Subject = "S1 " + i, Body = new TextPart("plain") { Text = "scanned " + i } };
                    message.From.Add(new MailboxAddress("Sender", "sender@source.test"));
                    message.To.Add(new MailboxAddress("Room", ImapConnectorTests.User + "@source.test"));
                    folder.Append(message);
                }
                client.Disconnect(true);
            }

            var configuration = ImapConnectorTests.ImapConfiguration(ImapConnectorTests.Password);
            configuration.ApplicationName = "scan-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            configuration.MigrationPlatform = MigrationPlatformExport.Imap;
            configuration.MigrationFolders = MigrationFolders.SpecifiedOnly;
            configuration.IncludedFolders = new List<string> { folderName };
            configuration.EmailFromDate = new DateTime(2000, 1, 1);
            configuration.EmailToDate = DateTime.Now.AddDays(1);
            var itemKey = Guid.NewGuid();
            var row = ScanMail(configuration, "Imap", new { ItemKey = itemKey, ExportUserName = ImapConnectorTests.User, Password = ImapConnectorTests.Password, ImportUserName = "bob@example.test", ScanEmails = true });
            Assert.Equal(itemKey.ToString(), row["Id"]);
            Assert.Equal(ImapConnectorTests.User, row["UserId"]);
            Assert.Equal(3L, Convert.ToInt64(row["TotalEmails"]));
        }

        /// <summary>S1 PST: the mail scan of a user's personal-folders file (ArchivePath, as the PST
        /// discovery reads it) counts the messages of all its folders.</summary>
        [Fact]
        public void Mail_scan_of_a_pst_file_counts_the_messages_of_its_folders()
        {
            var pstPath = Path.Combine(_dir, "user.pst");
            var subjects = Tests.Core.WorkerTests.WritePst(pstPath);
            var configuration = new Configuration
            {
                ApplicationName = "scan-" + Guid.NewGuid().ToString("N").Substring(0, 8),
                MigrationPlatform = MigrationPlatformExport.Pst,
                PstEncoding = "utf-8",
                PstIncludeFolderWithMissingContainerClass = true,
                EmailFromDate = new DateTime(2000, 1, 1),
                EmailToDate = DateTime.Now.AddDays(1),
            };

            var row = ScanMail(configuration, "Pst", new { ItemKey = Guid.NewGuid(), ExportUserName = "pst-owner", ImportUserName = "pst@example.test", ArchivePath = pstPath, ScanEmails = true });
            Assert.Equal((long)subjects.Count, Convert.ToInt64(row["TotalEmails"]));
        }

        /// <summary>S1 GroupWise: the mail scan of a mailbox of the GroupWise object API stand-in counts
        /// its mail (the calendar's appointment is not mail).</summary>
        [Fact]
        public void Mail_scan_of_a_groupwise_mailbox_counts_its_mail()
        {
            var worker = new Tests.Legacy.LegacyWorker("gw-scan");
            var subjects = new[] { "GW scan one", "GW scan two", "GW scan three" };
            Tests.Legacy.GroupWiseWorkerTests.WriteAccount(worker.StandIn, "jdoe", subjects, "GW scan meeting");
            var configuration = Tests.Legacy.GroupWiseWorkerTests.GroupWiseConfiguration(worker);
            configuration.ApplicationName = "scan-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            configuration.ArchiveMigration = ArchiveMigration.Ignore; // the scan reads the live mailbox with Ignore or Both

            var row = ScanMail(configuration, "GroupWise", new { ItemKey = Guid.NewGuid(), ExportUserName = "jdoe", ImportUserName = "jdoe@example.test", ArchivePath = string.Empty, ScanEmails = true },
                new Dictionary<string, string> { ["STANDIN_DATA_FOLDER"] = worker.StandIn });
            Assert.Equal((long)subjects.Length, Convert.ToInt64(row["TotalEmails"]));
        }

        /// <summary>Runs one mail scan item in the scanner process, as 052 EnvironmentScanProcessMonitor
        /// starts it, and returns the statistics row that the scan stored in the application's own store.</summary>
        private Dictionary<string, object> ScanMail(Configuration configuration, string reportType, object item, Dictionary<string, string> environment = null) =>
            ScanMail(_dir, configuration, reportType, item, environment);

        /// <summary>The same in a given folder (also used by the Google mail scan test).</summary>
        internal static Dictionary<string, object> ScanMail(string folder, Configuration configuration, string reportType, object item, Dictionary<string, string> environment)
        {
            var configFile = Path.Combine(folder, "mail-scan.xml");
            configuration.Save(configFile);
            var options = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                ConfigurationPath = configFile,
                Options = new { ScanSourceOption = "Email", ReportType = reportType, OutputFolderPath = folder, ItemToScan = item }
            });

            var exe = ProgramProcess.Find("Scanner", "EnvironmentScanProcess.exe");
            environment = environment ?? new Dictionary<string, string>();
            environment["Options"] = options;
            var (exitCode, log) = ProgramProcess.Run(exe, string.Empty, environment);
            Assert.True(exitCode == 0, $"exit {exitCode}: {log}");

            configuration.InitStorageContext();
            var store = new DbAccessCreator().Create(configuration, typeof(EmailScanStatisticsEntity), configuration.ApplicationName, true);
            // the application's own store holds one row: the scanned user's
            var row = store.ExecuteCustomQuery($"SELECT Id, UserId, TotalEmails FROM {nameof(EmailScanStatisticsEntity)}");
            Assert.True(row != null && row.Count > 0, "no statistics row for the scanned user: " + log);
            return row;
        }
    }
}
