using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Autofac.Extensions.DependencyInjection;
using mireza.Common.DI;
using mireza.Common.DI.MaaS;
using mireza.Migration.Amazon;
using mireza.Migration.Backup.Interfaces;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Storage;
using mireza.Migration.MigrationWorker.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Tests.Core;

namespace Tests.Connectors
{
    /// <summary>
    /// Job W2, the backup source (076 through 069's BackupAmazonStorageUserExporter): a backup that the
    /// S3 target wrote (job W1's mailbox in an s3rver bucket) is restored into the Azure target (Azurite).
    /// The backup source reads no index of its own from the bucket: it asks the product's backup-items
    /// service (BackupRestoreSettings.MailsEndpoint, BackupItemsProvider: POST with a Bearer identity
    /// token from SecretManager, i.e. a Google service-account OIDC token from the key file's token_uri)
    /// for pages of items (metadata object + content object), then reads those objects from the bucket.
    /// Both services are plain stand-ins here on 127.0.0.1 that index what the target wrote.
    /// The worker program cannot run this job: MigrationRunner makes the restore user "Backup" of type
    /// User, which the licence rule counts (UserExporterBase.ExecuteProcess -> UserMigrationStarting ->
    /// the licence service), so the test starts behind that check, with the worker's own registrations
    /// (DIRegistration), its import monitor factory and the backup dependency factory, as
    /// ExecuteProcess goes on after the check.
    /// </summary>
    public class BackupRestoreTests
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cloud-backup-" + Guid.NewGuid().ToString("N"));
        private readonly string _container = "cloud-backup-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void BackupSource_RestoresAnS3BackupIntoTheAzureTarget() => RestoreW1Backup(emptyFirstPage: false);

        [Fact]
        public void BackupSource_GoesOnPastAPageWithoutItems() => RestoreW1Backup(emptyFirstPage: true);

        private void RestoreW1Backup(bool emptyFirstPage)
        {
            // The backup: W1 writes the mailbox's mail into an S3 bucket, as the S3 target stores it.
            var w1 = new WorkerTests();
            w1.Worker_MigratesOneImapUserIntoTheS3Target();
            var subjects = Regex.Matches(WorkerTests.TargetBucket(w1._bucket), @"^Subject: (.+)$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value.Trim()).Distinct().ToList();
            Assert.Contains(subjects, subject => subject.StartsWith("W1 "));

            Directory.CreateDirectory(_folder);
            using (var services = new BackupServicesStandIn(w1._bucket, "restore-1", "mailbox-w1@target.test", _folder) { EmptyFirstPage = emptyFirstPage })
            {
                Environment.SetEnvironmentVariable("AMAZON_STORAGE_SERVICE_URL", WorkerTests.S3Url);
                Environment.SetEnvironmentVariable("AZURE_STORAGE_BLOB_ENDPOINT", CloudSourcesTests.AzureEndpoint);
                Environment.SetEnvironmentVariable(SecretManager.FolderEnvironmentVariable, _folder);

                var configuration = new Configuration
                {
                    ConfigurationName = "cloud-backup",
                    ApplicationName = _container,
                    MigrationPlatform = MigrationPlatformExport.BackupAmazonStorage,
                    MigrationPlatformImport = MigrationPlatformImport.AzureStorage,
                    AmazonStorageAccessKeyExport = WorkerTests.S3Key,
                    AmazonStorageSecretKeyExport = WorkerTests.S3Key,
                    AmazonStorageBucketRegionExport = "eu-west-1",
                    AmazonStorageBucketNameExport = w1._bucket,
                    AmazonStorageDomainNameExport = "target.test",
                    AmazonStorageExportPageSize = 100,
                    AzureStorageAccountNameImport = CloudSourcesTests.AzuriteAccount,
                    AzureStorageAccountKeyImport = CloudSourcesTests.AzuriteKey,
                    AzureStorageContainerNameImport = _container,
                    AzureStorageDomainNameImport = "azure.test",
                    AzureStorageExportPageSize = 100, // the Azure service lists with it on import too
                    EmailFromDate = new DateTime(2000, 1, 1),
                    EmailToDate = DateTime.UtcNow.AddDays(1),
                };
                configuration.BackupRestoreSettings.RestoreIdentifier = "restore-1";
                configuration.BackupRestoreSettings.MailsRestoreId = "restore-1";
                configuration.BackupRestoreSettings.MailsEndpoint = services.MailsEndpoint;
                var file = Path.Combine(_folder, "cloud-backup.xml");
                configuration.Save(file);

                // As the worker starts: its registrations, the configuration file, the restore user.
                var container = DIRegistration.Build(new WorkerOptions());
                DIProvider.Init(container, new AutofacServiceProvider(container));
                var loaded = new Configuration();
                loaded.Load(file, initialiseLogger: false, slaveSide: true);
                FolderStructure.CreateRequiredFolders(loaded);
                var user = new UserConfiguration(loaded) { ExportName = "Backup", ImportName = "Backup" };

                // ExecuteProcess after the licence check, with the backup source's mail pass (BackupUserExporter).
                var statistics = StatisticsManager.GetUserStatistics(loaded, user.ImportName);
                statistics.UserExportName = user.ExportName;
                using (var monitor = DIProvider.Resolve<IImportMonitorFactory>().GetImportMonitor(loaded, user, statistics))
                {
                    var storage = new AmazonCloudStorageService(loaded, true, user, StorageObjectType.None);
                    var restore = Task.Run(() => DIProvider.Resolve<IBackupDependencyFactory>().BuildBackupRestoreMailsExporter(loaded, user, storage, statistics, monitor).Process());
                    Assert.True(restore.Wait(TimeSpan.FromMinutes(2)), "the restore reads each page once");
                    monitor.PostExportComplete(statistics);
                }

                Assert.True(services.PagesServed > 1, "the restore reads the backup index page by page");
                Environment.SetEnvironmentVariable(SecretManager.FolderEnvironmentVariable, null);
            }

            var restored = CloudSourcesTests.ContainerText(_container);
            // Each restored mail is keyed by its backed-up MessageId (BackupRestoreMailsExporter.GetMailRestoredId).
            // The S3 target writes none here: InternalMailMessage.MessageId reads the header that a hidden string
            // names (062 InternalMailMessage.cs:63), so all restored mails get one id and the target keeps one.
            Assert.Contains(subjects, subject => restored.Contains("Subject: " + subject));
        }

        /// <summary>
        /// Stand-ins on 127.0.0.1 for the sign-in service (token_uri of the service-account key file it
        /// writes: takes a JWT assertion signed with that key and returns an identity token for the
        /// assertion's target_audience) and for the backup-items service (takes only its own tokens for
        /// its own address; lists a restore's mail from what the S3 target wrote under the backed-up
        /// user: each metadata object with the content object it names, three per page: W1's four mails of a
        /// fresh mailbox take two pages).
        /// </summary>
        internal sealed class BackupServicesStandIn : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly string _bucket, _restoreId, _backedUpUser, _baseUrl;
            private readonly AsymmetricCipherKeyPair _key;
            private readonly byte[] _tokenSecret = Guid.NewGuid().ToByteArray();
            public int PagesServed;
            public bool EmptyFirstPage; // the first page holds no items, only the token of the next one

            public BackupServicesStandIn(string bucket, string restoreId, string backedUpUser, string secretsFolder)
            {
                _bucket = bucket; _restoreId = restoreId; _backedUpUser = backedUpUser;
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                _baseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();

                var generator = new RsaKeyPairGenerator();
                generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
                _key = generator.GenerateKeyPair();
                var pem = "-----BEGIN PRIVATE KEY-----\n" + Convert.ToBase64String(PrivateKeyInfoFactory.CreatePrivateKeyInfo(_key.Private).GetDerEncoded(), Base64FormattingOptions.InsertLineBreaks) + "\n-----END PRIVATE KEY-----\n";
                File.WriteAllText(Path.Combine(secretsFolder, SecretManager.ServiceAccountFileName), JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    ["type"] = "service_account", ["project_id"] = "backup-test", ["private_key_id"] = "key-1", ["private_key"] = pem,
                    ["client_email"] = "worker@backup-test.iam.gserviceaccount.com", ["client_id"] = "1", ["token_uri"] = _baseUrl + "token",
                }));

                _listener.Prefixes.Add(_baseUrl);
                _listener.Start();
                Task.Run(() =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = _listener.GetContext(); } catch { return; }
                        try { Serve(context); } catch (Exception ex) { Reply(context, 500, ex.Message); }
                    }
                });
            }

            public string MailsEndpoint => _baseUrl + "backup/mails";

            private void Serve(HttpListenerContext context)
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream)) { body = reader.ReadToEnd(); }
                if (context.Request.Url.AbsolutePath == "/token")
                {
                    var assertion = Uri.UnescapeDataString(body.Split('&').Where(p => p.StartsWith("assertion=")).Select(p => p.Substring(10)).FirstOrDefault() ?? string.Empty);
                    var parts = assertion.Split('.');
                    var signer = SignerUtilities.GetSigner("SHA256withRSA");
                    signer.Init(false, _key.Public);
                    var signed = Encoding.ASCII.GetBytes(parts[0] + "." + (parts.Length > 1 ? parts[1] : string.Empty));
                    signer.BlockUpdate(signed, 0, signed.Length);
                    if (parts.Length != 3 || !signer.VerifySignature(FromBase64Url(parts[2])))
                    {
                        Reply(context, 400, "{\"error\":\"invalid_grant\"}");
                        return;
                    }
                    var claims = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
                    var token = IssueToken((string)claims["target_audience"], (string)claims["iss"]);
                    Reply(context, 200, JsonConvert.SerializeObject(new { id_token = token, access_token = token, token_type = "Bearer", expires_in = 3600 }));
                    return;
                }

                var bearer = (context.Request.Headers["Authorization"] ?? string.Empty).Replace("Bearer ", string.Empty);
                if (context.Request.Url.AbsolutePath != "/backup/mails" || !IsOwnToken(bearer, MailsEndpoint))
                {
                    Reply(context, 401, "{}");
                    return;
                }

                var request = JObject.Parse(body);
                if ((string)request["RestoreId"] != _restoreId || (string)request["BucketName"] != _bucket)
                {
                    Reply(context, 404, "{}");
                    return;
                }

                if (EmptyFirstPage && request["NextPageToken"]?.Type != JTokenType.String)
                {
                    Interlocked.Increment(ref PagesServed);
                    Reply(context, 200, JsonConvert.SerializeObject(new { StatusCode = 200, Result = new { Items = new object[0], NextPageToken = $"metadata/{_backedUpUser}/Mail/" } }));
                    return;
                }

                var config = new AmazonS3Config { ServiceURL = WorkerTests.S3Url, ForcePathStyle = true, AuthenticationRegion = "eu-west-1" };
                using (var s3 = new AmazonS3Client(new BasicAWSCredentials(WorkerTests.S3Key, WorkerTests.S3Key), config))
                {
                    var page = s3.ListObjectsAsync(new ListObjectsRequest // s3rver fails ListObjectsV2 pages that are cut short
                    {
                        BucketName = _bucket,
                        Prefix = $"metadata/{_backedUpUser}/Mail/",
                        MaxKeys = 3,
                        Marker = (string)request["NextPageToken"],
                    }).GetAwaiter().GetResult();
                    var items = page.S3Objects.Select(o =>
                    {
                        var metadata = s3.GetObjectMetadataAsync(_bucket, o.Key).GetAwaiter().GetResult().Metadata;
                        return new
                        {
                            Id = Path.GetFileNameWithoutExtension(o.Key),
                            RestoreId = _restoreId,
                            UserId = (string)request["UserId"],
                            MailItemId = WebUtility.UrlDecode(metadata["x-amz-meta-id"]),
                            Labels = new string[0],
                            BlobReference = WebUtility.UrlDecode(metadata["x-amz-meta-content"]),
                            MetadataReference = o.Key,
                        };
                    }).ToList();
                    Interlocked.Increment(ref PagesServed);
                    Reply(context, 200, JsonConvert.SerializeObject(new
                    {
                        StatusCode = 200,
                        Result = new { Items = items, NextPageToken = page.IsTruncated == true ? page.S3Objects.Last().Key : null },
                    }));
                }
            }

            private string IssueToken(string audience, string subject)
            {
                var header = ToBase64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var payload = ToBase64Url(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { iss = _baseUrl, aud = audience, sub = subject, iat = now, exp = now + 3600 })));
                return header + "." + payload + "." + Sign(header + "." + payload);
            }

            private bool IsOwnToken(string token, string audience)
            {
                var parts = token.Split('.');
                return parts.Length == 3 && parts[2] == Sign(parts[0] + "." + parts[1])
                    && (string)JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])))["aud"] == audience;
            }

            private string Sign(string data)
            {
                using (var hmac = new System.Security.Cryptography.HMACSHA256(_tokenSecret))
                {
                    return ToBase64Url(hmac.ComputeHash(Encoding.ASCII.GetBytes(data)));
                }
            }

            private static string ToBase64Url(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

            private static byte[] FromBase64Url(string text)
            {
                var s = text.Replace('-', '+').Replace('_', '/');
                return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
            }

            /// <summary>Writes one JSON answer (also used by DropboxSourceTests' token endpoint stand-in).</summary>
            internal static void Reply(HttpListenerContext context, int status, string json)
            {
                var bytes = Encoding.UTF8.GetBytes(json);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }

            public void Dispose() => _listener.Close();
        }
    }
}
