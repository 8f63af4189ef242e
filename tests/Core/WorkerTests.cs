using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using MimeKit;
using Tests.Programs;

namespace Tests.Core
{
    /// <summary>
    /// Job W1: the worker program (mireza.MigrationWorker.exe: WorkerOptions -> DIRegistration.Build ->
    /// Program.RunMigration -> MigrationRunner -> Configuration.Load -> RunExport -> IUserExporter.Process
    /// -> the import monitor from IImportMonitorFactory; exit code = ResultStatus) for one user, from the
    /// IMAP source (the Dovecot that .ci/run starts: IMAP_TEST_PORT, IMAP_TEST_USER, IMAP_TEST_PASSWORD)
    /// into the Amazon S3 target (the s3rver that .ci/run starts: AMAZON_STORAGE_SERVICE_URL). The Exchange
    /// target is not used: its importer names every mail folder through hidden strings (026
    /// ResourceTextLookup), which return no text here. The user is a mailbox, which the licence rule does
    /// not count.
    /// </summary>
    public class WorkerTests
    {
        private static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("IMAP_TEST_PORT") ?? "10143");
        private static readonly string User = Environment.GetEnvironmentVariable("IMAP_TEST_USER") ?? "conn-user";
        private static readonly string Password = Environment.GetEnvironmentVariable("IMAP_TEST_PASSWORD") ?? "conn-secret";
        private static readonly string S3Url = Environment.GetEnvironmentVariable("AMAZON_STORAGE_SERVICE_URL") ?? "http://127.0.0.1:4568";

        // the key pair the local S3 server (s3rver) accepts
        private const string S3Key = "S3RVER";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "core-w1-" + Guid.NewGuid().ToString("N"));
        private readonly string _bucket = "core-w1-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public WorkerTests()
        {
            Directory.CreateDirectory(_folder);
        }

        private string WriteConfiguration(string importName)
        {
            var configuration = new Configuration
            {
                ConfigurationName = "core-w1",
                MigrationPlatform = MigrationPlatformExport.Imap,
                MigrationPlatformImport = MigrationPlatformImport.AmazonStorage,
                ImapServerAddress = "127.0.0.1",
                ImapServerPort = Port,
                ImapSSL = false,
                ImapServerConnectTimeout = 10,
                ImapServerReadTimeout = 30,
                ImapAuthentication = ImapAuthentication.UserCredentials,
                ImapTestName = User,
                ImapTestPassword = Password,
                AmazonStorageAccessKeyImport = S3Key,
                AmazonStorageSecretKeyImport = S3Key,
                AmazonStorageBucketRegionImport = "eu-west-1",
                AmazonStorageBucketNameImport = _bucket,
                AmazonStorageDomainNameImport = "target.test",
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

        /// <summary>The content of every object the target bucket holds.</summary>
        private string TargetBucket()
        {
            var config = new AmazonS3Config { ServiceURL = S3Url, ForcePathStyle = true, AuthenticationRegion = "eu-west-1" };
            using (var s3 = new AmazonS3Client(new BasicAWSCredentials(S3Key, S3Key), config))
            {
                var objects = s3.ListObjectsV2Async(new ListObjectsV2Request { BucketName = _bucket }).GetAwaiter().GetResult().S3Objects;
                return string.Join("\n", objects.Select(o =>
                {
                    using (var response = s3.GetObjectAsync(_bucket, o.Key).GetAwaiter().GetResult())
                    using (var reader = new StreamReader(response.ResponseStream))
                    {
                        return reader.ReadToEnd();
                    }
                }));
            }
        }

        [Fact]
        public void Worker_MigratesOneImapUserIntoTheS3Target()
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
                client.Inbox.Append(message); // MailKit's extension (namespace MailKit), not LINQ's Enumerable.Append
                client.Disconnect(true);
            }

            const string importName = "mailbox-w1@target.test";
            var exe = ProgramProcess.Find("Worker", "mireza.MigrationWorker.exe");
            var run = ProgramProcess.Run(exe, $"\"/File:{WriteConfiguration(importName)}\" \"/Name:{importName}\"",
                new Dictionary<string, string> { ["AMAZON_STORAGE_SERVICE_URL"] = S3Url }, 600000);

            // Main exits with the ResultStatus of the run (4 for an exception that escapes it).
            Assert.True((int)ResultStatus.Success == run.ExitCode, $"exit code {run.ExitCode}: {run.Output}");
            Assert.Contains(subject, TargetBucket());
        }
    }
}
