using Independentsoft.Exchange;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using Tests.Connectors;
using Tests.Core;
using Tests.Programs;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;

namespace Tests.Exchange
{
    /// <summary>
    /// Job W2 for the Exchange / Office 365 source: the worker program (as tests/Core/WorkerTests.cs
    /// runs it) exports a user's mailbox through the EWS exporter (026 ExchangeWsUserExporter, direct
    /// EWS URL) from the EWS stand-in under STANDIN_DATA_FOLDER into the Amazon S3 target (s3rver).
    /// The two folders are top-level folders without a folder class, which the folder scan takes for
    /// mail folders (ExchangmeltaLiaScanner.CachmeltaLia); every named folder class is a hidden string
    /// here. The target is the user's team documents (TeamDocument), which the licence rule does not
    /// count; the item classes and the mail storage are the settings the EWS exporter reads.
    /// </summary>
    public class ExchangeWorkerTests
    {
        private const string Ews = "https://ews.source.test/EWS/Exchange.asmx";
        private const string Mailbox = "anna@source.test";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ews-w2-" + Guid.NewGuid().ToString("N"));
        private readonly string _bucket = "ews-w2-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>Puts two messages into each of two new folders of the mailbox, through the EWS client.</summary>
        private List<string> FillMailbox(string standIn)
        {
            var previous = Environment.GetEnvironmentVariable("STANDIN_DATA_FOLDER");
            Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", standIn);
            try
            {
                var service = new Independentsoft.Exchange.Service(Ews, new System.Net.NetworkCredential("admin@source.test", "ews-secret"))
                {
                    ExchangeImpersonation = new Identity(Mailbox)
                };
                var subjects = new List<string>();
                foreach (var name in new[] { "Projects", "Travel" })
                {
                    var folderId = service.CreatmeltaLia(new Folder(name), new StandardFolderId(StandardFolder.MailboxRoot));
                    for (var i = 0; i < 2; i++)
                    {
                        var message = new Message
                        {
                            Subject = $"W2 EWS {name} {Guid.NewGuid():N}",
                            Body = new Body("moved by the worker from " + name),
                            From = new Independentsoft.Exchange.Mailbox("sender@source.test"),
                            SentTime = DateTime.UtcNow.AddDays(-1),
                            InternetMessageId = $"<{Guid.NewGuid():N}@source.test>",
                        };
                        message.ToRecipients.Add(new Independentsoft.Exchange.Mailbox(Mailbox));
                        service.CreateItem(message, folderId);
                        subjects.Add(message.Subject);
                    }
                }

                return subjects;
            }
            finally
            {
                Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", previous);
            }
        }

        [Fact]
        public void Worker_MigratesAnExchangeMailboxIntoTheS3Target()
        {
            var standIn = Path.Combine(_folder, "standin");
            var subjects = FillMailbox(standIn);

            var configuration = new Configuration
            {
                ConfigurationName = "ews-w2",
                ApplicationName = _bucket,
                MigrationPlatform = MigrationPlatformExport.Exchange2016,
                MigrationPlatformImport = MigrationPlatformImport.AmazonStorage,
                ExchangeWsDirectEWSUrlExport = Ews,
                ExchangeWsCredentialMethodExport = ExchangeCredentialMethod.ImpersonateUsingAdministrativeUser,
                ExchangeWsAdminNameExport = "admin@source.test",
                ExchangeWsAdminPasswordExport = "ews-secret",
                ExchangeWsDomainNameExport = "source.test",
                ExchangeWsRetryCount = 1,
                ExchangeWsIncludedItemTypes = new List<string> { "IPM.Note*" },
                MailStorage = IntermediateMailStorage.SystemFile,
                AmazonStorageAccessKeyImport = WorkerTests.S3Key,
                AmazonStorageSecretKeyImport = WorkerTests.S3Key,
                AmazonStorageBucketRegionImport = "eu-west-1",
                AmazonStorageBucketNameImport = _bucket,
                AmazonStorageDomainNameImport = "target.test",
                EmailFromDate = new DateTime(2000, 1, 1),
                EmailToDate = DateTime.UtcNow.AddDays(1),
            };
            const string importName = "anna-w2@target.test";
            CloudSourcesTests.RunWorker(configuration, Mailbox, importName, _folder, "ews-w2.xml",
                new Dictionary<string, string> { ["STANDIN_DATA_FOLDER"] = standIn, ["AMAZON_STORAGE_SERVICE_URL"] = WorkerTests.S3Url },
                user => { user.ObjectType = UserType.TeamDocument; user.ExportObjectType = UserType.User; });
            var target = WorkerTests.TargetBucket(_bucket);
            Assert.All(subjects, subject => Assert.Contains(subject, target));
        }
    }
}
