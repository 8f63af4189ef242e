using System.Diagnostics;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.Imap;
using PoweredBy.Common.Models.EnvironmentScan;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.Domain.Utils;
using Tests.Connectors;
using Tests.Data;
using Tests.Programs;

namespace Tests.Service
{
    public class EnvironmentScanTests
    {
        private static RetryExecuterBase Retry() => new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));

        /// <summary>A new folder of the IMAP test user holding the given number of messages.</summary>
        internal static string NewImapFolder(int messages)
        {
            var folderName = "M8-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var client = new ImapClient())
            {
                client.Connect("127.0.0.1", ImapConnectorTests.Port, SecureSocketOptions.None);
                client.Authenticate(ImapConnectorTests.User, ImapConnectorTests.Password);
                var folder = client.GetFolder(client.PersonalNamespaces[0]).Create(folderName, true);
                for (var i = 0; i < messages; i++)
                {
                    var message = new MimeMessage { Subject = "M8 " + i, Body = new TextPart("plain") { Text = "scanned " + i } };
                    message.From.Add(new MailboxAddress("Sender", "sender@source.test"));
                    message.To.Add(new MailboxAddress("Room", ImapConnectorTests.User + "@source.test"));
                    folder.Append(message);
                }
                client.Disconnect(true);
            }
            return folderName;
        }

        /// <summary>
        /// M8: the portal's environment scan request for an IMAP configuration (its one migration
        /// item: the IMAP test user, its own folder of three messages) goes to the primary over the
        /// gRPC client; the service's EnvironmentScanService starts the scanner program
        /// (EnvironmentScanProcess.exe, installed beside the service) with the item in its "Options"
        /// variable, collects the statistics the scanner stored, writes the HTML report into the
        /// configuration's report folder and stores the completed scan with its mail report in the
        /// platform database, where the portal reads it.
        /// </summary>
        [Fact]
        public async Task ScanRequestOverGrpcRunsTheScannerAndStoresTheMailReport()
        {
            var folderName = NewImapFolder(3);
            var database = StatsProcessorTests.NewMainDatabase();
            var configuration = ImapConnectorTests.ImapConfiguration(ImapConnectorTests.Password);
            configuration.MigrationPlatform = MigrationPlatformExport.Imap;
            configuration.MigrationFolders = MigrationFolders.SpecifiedOnly;
            configuration.IncludedFolders = new List<string> { folderName };
            configuration.EmailFromDate = new DateTime(2000, 1, 1);
            configuration.EmailToDate = DateTime.Now.AddDays(1);
            // The target (every configuration of the portal has one) gives the import domain.
            configuration.MigrationPlatformImport = MigrationPlatformImport.AmazonStorage;
            configuration.AmazonStorageDomainNameImport = "m8-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".test";
            var stored = ToolsServiceTests.StoreConfiguration(database, configuration);
            new MigrationItemRepositoryPostgre(database, Retry()).Insert(new MigrationItem
            {
                ConfigurationId = stored.ConfigurationId, ExportName = ImapConnectorTests.User, Password = ImapConnectorTests.Password,
                ImportName = "m8@target.test", ExportType = UserType.Mailbox, Mail = true, Migrate = true
            }, stored.UserId);

            // The installed layout: the scanner program beside the service, where ProcessUtils
            // starts it from (the folder of the service's engine; existing files stay).
            var serviceFolder = Path.GetDirectoryName(ProgramProcess.Find("MigrationService", "MelveVia.MigrationService.exe"));
            var scanner = Path.GetDirectoryName(ProgramProcess.Find("Scanner", "EnvironmentScanProcess.exe"));
            using (var link = Process.Start(new ProcessStartInfo("cp", $"-rsn \"{scanner}/.\" \"{serviceFolder}\"") { UseShellExecute = false }))
            {
                link.WaitForExit();
            }

            using (var service = await MigrationServiceTests.RunningService.Start(database))
            {
                var primary = new GrpcClientsFactory(new MasterRegistryRepositoryPostgre(database, Retry())).BuildPrimaryMigrationServiceClient();
                await primary.StartEnvironmentScan(new EnvironmentScanRequest
                {
                    ConfigurationId = stored.ConfigurationId, CustomerId = stored.CustomerId, UserId = stored.UserId, ExportDomainName = "source.test",
                    Options = new ImapScanEnvironmentOptions { ScanSourceOption = ScanSourceOption.Email, MaxThreads = 1 }
                });

                var scans = new EnvironmentScanRepositoryPostgre(database, Retry());
                EnvironmentScanEntry entry = null;
                for (var i = 0; i < 90; i++)
                {
                    await Task.Delay(2000);
                    entry = scans.GetScanReport(stored.ConfigurationId, EnvironmentScanReportType.Imap);
                    if (entry != null && !entry.Status.IsInProgress() && (await primary.GetEnvironmentScanState()).ConfigurationId != stored.ConfigurationId)
                    {
                        break;
                    }
                }

                Assert.True(entry?.Status == EnvironmentScannerStatus.Completed, entry?.Status + " " + entry?.ProgressState + "\n" + service.Log());
                var mail = EnvironmentScanUtil.DeserializeMailScanReportExplicit(entry.MailReport);
                Assert.True(mail.TotalEmails == 3, entry.MailReport + "\n" + service.Log());
                Assert.Equal("1 of 1 items processed.", entry.ProgressState);
            }
        }
    }
}
