using Xunit;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.Statistics.Mail;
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
        /// ScanDispatcher's file scan, and the user's report row names the user with its counts.</summary>
        [Fact]
        public void File_scan_of_a_folder_writes_the_users_report_row_with_its_counts()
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

            var rows = Directory.GetFiles(output).Select(File.ReadAllText).Where(text => text.Contains("alice")).ToList();
            Assert.True(rows.Count == 1, $"no report row for alice in {output}: {string.Join(", ", Directory.GetFiles(output))} {log}");
            // The row shows the user's files (3) and folders (2: the root and Projects).
            Assert.Matches(@"alice.*\b3\b.*\b2\b", rows[0].Replace("\n", " "));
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
            var configFile = Path.Combine(_dir, "mail-scan.xml");
            configuration.Save(configFile);

            var itemKey = Guid.NewGuid();
            var options = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                ConfigurationPath = configFile,
                Options = new
                {
                    ScanSourceOption = "Email",
                    ReportType = "Imap",
                    OutputFolderPath = _dir,
                    ItemToScan = new { ItemKey = itemKey, ExportUserName = ImapConnectorTests.User, Password = ImapConnectorTests.Password, ImportUserName = "bob@example.test", ScanEmails = true }
                }
            });

            var exe = ProgramProcess.Find("Scanner", "EnvironmentScanProcess.exe");
            var (exitCode, log) = ProgramProcess.Run(exe, string.Empty, new Dictionary<string, string> { ["Options"] = options });
            Assert.True(exitCode == 0, $"exit {exitCode}: {log}");

            configuration.InitStorageContext();
            var store = new DbAccessCreator().Create(configuration, typeof(EmailScanStatisticsEntity), configuration.ApplicationName, true);
            // the application's own store holds one row: the scanned user's
            var row = store.ExecuteCustomQuery($"SELECT Id, UserId, TotalEmails FROM {nameof(EmailScanStatisticsEntity)}");
            Assert.True(row != null && row.Count > 0, "no statistics row for the scanned user: " + log);
            Assert.Equal(itemKey.ToString(), row["Id"]);
            Assert.Equal(ImapConnectorTests.User, row["UserId"]);
            Assert.Equal(3L, Convert.ToInt64(row["TotalEmails"]));
        }
    }
}
