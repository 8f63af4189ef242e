using MailKit.Net.Imap;
using MailKit.Security;
using mireza.Migration.Core;
using mireza.Migration.Imap;

namespace Tests.Connectors
{
    /// <summary>
    /// The IMAP source (066) against the Dovecot that .ci/run starts on 127.0.0.1
    /// (IMAP_TEST_PORT, IMAP_TEST_USER, IMAP_TEST_PASSWORD): the connection test that the worker's
    /// exporter and the console run before a migration.
    /// </summary>
    public class ImapConnectorTests
    {
        internal static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("IMAP_TEST_PORT") ?? "10143");
        internal static readonly string User = Environment.GetEnvironmentVariable("IMAP_TEST_USER") ?? "conn-user";
        internal static readonly string Password = Environment.GetEnvironmentVariable("IMAP_TEST_PASSWORD") ?? "conn-secret";

        internal static Configuration ImapConfiguration(string password) => new Configuration
        {
            ImapServerAddress = "127.0.0.1",
            ImapServerPort = Port,
            ImapSSL = false,
            ImapServerConnectTimeout = 10,
            ImapServerReadTimeout = 30,
            ImapAuthentication = ImapAuthentication.UserCredentials,
            ImapTestName = User,
            ImapTestPassword = password,
            // Inbox, Sent, Drafts, Trash, as a configuration file names them
            ImapSpecialFolderNames = new List<string> { "INBOX", "Sent", "Drafts", "Trash" },
            ExcludedFolders = new List<string>()
        };

        [Fact]
        public void TestConnection_ListsTheMailboxFoldersOfTheUser()
        {
            using (var client = new ImapClient())
            {
                client.Connect("127.0.0.1", Port, SecureSocketOptions.None);
                client.Authenticate(User, Password);
                var root = client.GetFolder(client.PersonalNamespaces[0]);
                if (!root.GetSubfolders().Any(f => f.Name == "Projects"))
                {
                    root.Create("Projects", true);
                }
                client.Disconnect(true);
            }

            var folders = new ImapUserExporter(ImapConfiguration(Password)).TestConnection();

            Assert.Contains(folders, f => f.Equals("INBOX", StringComparison.OrdinalIgnoreCase));
            Assert.Contains("Projects", folders);
        }

        [Fact]
        public void TestConnection_WrongPassword_FailsWithTheImapExporterError()
        {
            var error = Assert.Throws<ImapExporterException>(() => new ImapUserExporter(ImapConfiguration(Password + "-wrong")).TestConnection());

            Assert.Contains("Unable to authenticate", error.Message);
        }

        [Fact]
        public void AdminCredentials_RefusedImpersonation_DoesNotGoOnAsTheAdmin()
        {
            var configuration = ImapConfiguration(Password);
            configuration.ImapAuthentication = ImapAuthentication.AdminCredentials;
            configuration.ImapAdminName = User;
            configuration.ImapAdminPassword = Password;
            // Dovecot refuses the impersonate command after the admin login
            using (var exporter = new GenericImapExporter(configuration, new UserConfiguration(configuration) { ExportName = "other-user" }, new UserStatistics(), null))
            {
                Assert.Throws<ImapExporterException>(() => exporter.TestConnection());
                Assert.Throws<ImapExporterException>(() => exporter.TestConnection());
            }
        }
    }
}
