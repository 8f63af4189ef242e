using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using Newtonsoft.Json;
using Tests.Programs;

namespace Tests.Connectors
{
    /// <summary>
    /// Job W2 with Dropbox (046) as the source, through the worker program (RunExport ->
    /// DropboxUserExporter -> DropboxServiceReader). The reader's API addresses are hidden strings
    /// (MessageTexts, first called at 046 DropboxServiceBase.cs GetTeamMemberInfo), so a run ends at
    /// its first API call. What runs before that is the sign-in of the export admin: the
    /// authorisation code from the configuration and the PKCE verifier that was stored for the admin
    /// when the code was asked for are exchanged at the token endpoint (DropboxService.HostBusiness,
    /// pointed by DROPBOX_API_HOST at a stand-in on 127.0.0.1), and the token is kept, so that the
    /// single-use code is not sent again by the next run.
    /// </summary>
    public class DropboxSourceTests
    {
        private const string Admin = "admin@dropbox.test";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dropbox-w2-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void Worker_ExchangesTheAdminsAuthorisationCodeOnceAndKeepsTheToken()
        {
            var code = "code-" + Guid.NewGuid().ToString("N");
            var verifier = "verifier-" + Guid.NewGuid().ToString("N");
            var configuration = new Configuration
            {
                ConfigurationName = "dropbox-w2",
                ApplicationName = "dropbox-w2-" + Guid.NewGuid().ToString("N").Substring(0, 8), // the run's own data folder (auth cache, results)
                MigrationPlatform = MigrationPlatformExport.Dropbox,
                MigrationPlatformImport = MigrationPlatformImport.AzureStorage,
                DropboxAdminEmailExport = Admin,
                DropboxAuthorisationCodeExport = code,
                DropboxDomain = "dropbox.test",
                DropboxRetryCountExport = 1,
                DropboxTimeoutExport = 30000,
                AzureStorageAccountNameImport = CloudSourcesTests.AzuriteAccount,
                AzureStorageAccountKeyImport = CloudSourcesTests.AzuriteKey,
                AzureStorageContainerNameImport = "dropbox-w2-" + Guid.NewGuid().ToString("N").Substring(0, 8),
                AzureStorageDomainNameImport = "azure.test",
            };
            configuration.UserConfigurations.Add(new UserConfiguration(configuration)
            {
                ObjectType = UserType.DropboxAccount,
                ExportObjectType = UserType.DropboxAccount,
                ExportName = "alice@dropbox.test",
                ImportName = "alice@azure.test",
                ProcessUser = true,
                ProcessDocuments = true,
            });
            Directory.CreateDirectory(_folder);
            var file = Path.Combine(_folder, "dropbox-w2.xml");
            configuration.Save(file);
            // The verifier kept for the admin when the authorisation page was opened (code flow with PKCE).
            DropboxDatabaseHelper.SaveDropboxPKCE(configuration, Admin, new DropboxPKCE { CodeVerifier = verifier, CodeChallenge = "challenge" });

            using (var signIn = new TokenEndpointStandIn())
            {
                var exe = ProgramProcess.Find("Worker", "mireza.MigrationWorker.exe");
                var environment = new Dictionary<string, string>
                {
                    ["DROPBOX_API_HOST"] = signIn.BaseUrl,
                    ["AZURE_STORAGE_BLOB_ENDPOINT"] = CloudSourcesTests.AzureEndpoint,
                };
                var first = ProgramProcess.Run(exe, $"\"/File:{file}\" \"/Name:alice@azure.test\"", environment, 300000);
                var second = ProgramProcess.Run(exe, $"\"/File:{file}\" \"/Name:alice@azure.test\"", environment, 300000);

                var exchanges = signIn.Requests.Where(r => r["grant_type"] == "authorization_code").ToList();
                Assert.True(exchanges.Count == 1, $"{exchanges.Count} code exchanges\n{first.Output}\n{second.Output}");
                Assert.Equal(code, exchanges[0]["code"]);
                Assert.Equal(verifier, exchanges[0]["code_verifier"]);
                Assert.Equal(signIn.IssuedToken, DropboxDatabaseHelper.GetToken(configuration, Admin)?.AccessToken);
            }
        }

        /// <summary>
        /// A source user whose role changed and who is spelled with other letter case at the target
        /// (046 DropboxHelper.GetFinalAcls): the source entry is queued for update.
        /// </summary>
        [Fact]
        public void FinalAcls_RoleChangeOfAUserSpelledInOtherCase_IsUpdated()
        {
            var wanted = new AclItem { User = "bob@dropbox.test", Role = "writer", Scope = "user" };
            var source = new List<AclItem> { wanted };
            var destination = new List<AclItem> { new AclItem { User = "Bob@Dropbox.test", Role = "reader", Scope = "user" } };

            mireza.Migration.Dropbox.DropboxHelper.GetFinalAcls(new Configuration(), source, destination, out var remove, out var update, out var add, "item");

            Assert.Empty(remove);
            Assert.Empty(add);
            Assert.Equal(new[] { wanted }, update);
        }

        /// <summary>
        /// A second Dropbox request (046 DropboxRequest) built after a first one downloaded a file
        /// through the HttpClient that all of them share: it is built.
        /// </summary>
        [Fact]
        public void Request_BuiltAfterAnotherDownloadedAFile_IsBuilt()
        {
            var configuration = new Configuration { DropboxAdminEmailExport = Admin, DropboxTeamMemberFileAccessTokenExport = "member-token", DropboxTimeoutExport = 30000 };
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            using (var files = new HttpListener())
            {
                files.Prefixes.Add(url);
                files.Start();
                Task.Run(() => BackupRestoreTests.BackupServicesStandIn.Reply(files.GetContext(), 200, "0123456789"));
                var first = new mireza.Migration.Dropbox.DropboxRequest(configuration, new mireza.Migration.Dropbox.DropboxServiceInitArgs(configuration, "alice@dropbox.test"));
                var crypto = new mireza.Common.HashedResettableCryptoStreamWrapper(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), mireza.Common.FileHashType.None, mireza.Common.FileHashType.None);
                using (var file = first.GetDropboxFileStreamChunk(new InternalDocument { FileSize = 10 }, 1024, crypto, new Uri(url + "a.txt"), new WebHeaderCollection()))
                {
                    Assert.Equal(10, file.Length);
                }

                new mireza.Migration.Dropbox.DropboxRequest(configuration, new mireza.Migration.Dropbox.DropboxServiceInitArgs(configuration, "bob@dropbox.test"));
            }
        }

        /// <summary>A token endpoint on 127.0.0.1: takes an authorisation code with its verifier, or a
        /// refresh token it issued, and answers with a new access token.</summary>
        private sealed class TokenEndpointStandIn : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly string _refreshToken = "refresh-" + Guid.NewGuid().ToString("N");
            public readonly ConcurrentQueue<NameValueCollection> Requests = new ConcurrentQueue<NameValueCollection>();
            public readonly string IssuedToken = "access-" + Guid.NewGuid().ToString("N");
            public readonly string BaseUrl;

            public TokenEndpointStandIn()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                BaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
                _listener.Prefixes.Add(BaseUrl);
                _listener.Start();
                Task.Run(() =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = _listener.GetContext(); } catch { return; }
                        try { Serve(context); } catch (Exception ex) { BackupRestoreTests.BackupServicesStandIn.Reply(context, 500, ex.Message); }
                    }
                });
            }

            private void Serve(HttpListenerContext context)
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream)) { body = reader.ReadToEnd(); }
                var form = new NameValueCollection();
                foreach (var pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new[] { '=' }, 2)))
                {
                    form[Uri.UnescapeDataString(pair[0].Replace('+', ' '))] = pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : string.Empty;
                }
                Requests.Enqueue(form);
                var grant = form["grant_type"];
                var accepted = context.Request.Url.AbsolutePath == "/oauth2/token"
                    && (grant == "authorization_code" && !string.IsNullOrEmpty(form["code"]) && !string.IsNullOrEmpty(form["code_verifier"])
                        || grant == "refresh_token" && form["refresh_token"] == _refreshToken);
                if (!accepted)
                {
                    BackupRestoreTests.BackupServicesStandIn.Reply(context, 400, "{\"error\":\"invalid_grant\",\"error_description\":\"code or refresh token refused\"}");
                    return;
                }
                BackupRestoreTests.BackupServicesStandIn.Reply(context, 200, JsonConvert.SerializeObject(new
                {
                    access_token = IssuedToken, token_type = "bearer", expires_in = 14400,
                    refresh_token = _refreshToken, team_id = "dbtid:team",
                }));
            }

            public void Dispose() => _listener.Close();
        }
    }
}
