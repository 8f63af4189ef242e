using MailKit.Net.Imap;
using MailKit.Security;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using mireza.Migration.MigrationWorker.Utils;
using MimeKit;

namespace Tests.Core
{
    /// <summary>
    /// Job W1: the worker's own path (WorkerOptions -> DIRegistration.Build -> Program.RunMigration ->
    /// MigrationRunner -> Configuration.Load -> RunExport -> IUserExporter.Process -> import monitor)
    /// for one user, from the IMAP source (the Dovecot that .ci/run starts: IMAP_TEST_PORT,
    /// IMAP_TEST_USER, IMAP_TEST_PASSWORD) into the Exchange target's stand-in store
    /// (STANDIN_DATA_FOLDER). The user is a mailbox (import type Mailbox), which the licence rule does not count.
    /// </summary>
    public class WorkerTests : IDisposable
    {
        private static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("IMAP_TEST_PORT") ?? "10143");
        private static readonly string User = Environment.GetEnvironmentVariable("IMAP_TEST_USER") ?? "conn-user";
        private static readonly string Password = Environment.GetEnvironmentVariable("IMAP_TEST_PASSWORD") ?? "conn-secret";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "core-w1-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousStandIn = Environment.GetEnvironmentVariable("STANDIN_DATA_FOLDER");

        public WorkerTests()
        {
            Directory.CreateDirectory(_folder);
            Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", Path.Combine(_folder, "standin"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", _previousStandIn);
        }

        private string WriteConfiguration(string importName)
        {
            var configuration = new Configuration
            {
                ConfigurationName = "core-w1",
                MigrationPlatform = MigrationPlatformExport.Imap,
                MigrationPlatformImport = MigrationPlatformImport.Exchange2016,
                ImapServerAddress = "127.0.0.1",
                ImapServerPort = Port,
                ImapSSL = false,
                ImapServerConnectTimeout = 10,
                ImapServerReadTimeout = 30,
                ImapAuthentication = ImapAuthentication.UserCredentials,
                ImapTestName = User,
                ImapTestPassword = Password,
                ExchangeWsDirectEWSUrl = "https://127.0.0.1/EWS/Exchange.asmx",
                ExchangeWsCredentialMethod = ExchangeCredentialMethod.AdminImport,
                ExchangeWsAdminName = "admin@target.test",
                ExchangeWsAdminPassword = "admin-secret",
                ExchangeWsTestUserName = "admin@target.test",
                ExchangeWsDomainName = "target.test",
                EmailFromDate = new DateTime(2000, 1, 1),
                EmailToDate = DateTime.UtcNow.AddDays(1),
            };
            configuration.UserConfigurations.Add(new UserConfiguration(configuration)
            {
                ObjectType = UserType.Mailbox,
                ExportName = User,
                ImportName = importName,
                Password = Password,
                ProcessUser = true,
                ProcessMail = true,
            });
            var file = Path.Combine(_folder, "core-w1.xml");
            configuration.Save(file);
            return file;
        }

        [Fact]
        public void Worker_MigratesOneImapUserIntoTheExchangeStandIn()
        {
            var subject = "W1 " + Guid.NewGuid().ToString("N");
            using (var client = new ImapClient())
            {
                client.Connect("127.0.0.1", Port, SecureSocketOptions.None);
                client.Authenticate(User, Password);
                var message = new MimeMessage();
                message.From.Add(new MailboxAddress("Sender", "sender@source.test"));
                message.To.Add(new MailboxAddress("Room", User + "@source.test"));
                message.Subject = subject;
                message.Body = new TextPart("plain") { Text = "moved by the worker" };
                client.Inbox.Append(message);
                client.Disconnect(true);
            }

            const string importName = "mailbox-w1@target.test";
            var args = new[] { "/File:" + WriteConfiguration(importName), "/Name:" + importName };
            var options = new WorkerOptions();
            options.ParseArgs(args);

            var status = Program.RunMigration(args, DIRegistration.Build(options));

            Assert.Equal(ResultStatus.Success, status);
            var mailbox = Path.Combine(_folder, "standin", "Exchange", "mailboxes", importName);
            Assert.Contains(Directory.GetFiles(mailbox, "*.json", SearchOption.AllDirectories),
                f => File.ReadAllText(f).Contains(subject));
        }
    }
}
