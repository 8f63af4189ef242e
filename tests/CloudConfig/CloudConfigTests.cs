using CloudConfig;
using CloudConfig.Common.Models;
using CloudConfig.Migration;
using CloudConfig.Models;
using NLog;
using NLog.Config;
using NLog.Targets;
using ProfMan;

namespace Tests.CloudConfig
{
    public class CloudConfigTests : IDisposable
    {
        private const int PR_PROVIDER_DISPLAY_W = 0x3D16001F;
        private const int PR_ROH_PROXY_SERVER_W = 0x6622001F;
        private const int PR_ROH_FLAGS = 0x66230003;
        private static readonly CloudConfigApiStandIn Api = StartApi();
        private readonly string _data = Path.Combine(Path.GetTempPath(), "cc-tests-" + Guid.NewGuid().ToString("N"));

        public CloudConfigTests()
        {
            Directory.CreateDirectory(Path.Combine(_data, "autodiscover"));
            File.WriteAllText(Path.Combine(_data, "autodiscover", "users.json"),
                "{ \"new.user@example.test\": { \"Password\": \"Secret1\", \"Settings\": { \"ExternalMailboxServer\": \"mail.example.test\", " +
                "\"InternalRpcClientServer\": \"rpc.example.test\", \"ExternalMailboxServerRequiresSSL\": \"On\", \"UserDisplayName\": \"New User\" } } }");
            Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", _data);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", null);
            Directory.Delete(_data, true);
        }

        /// <summary>The profile switcher reads OutlookConfig.exe.config beside its assembly once per
        /// process (ApplicationConfiguration's static constructor, which any earlier test may have run):
        /// point the section it read at the stand-in.</summary>
        private static CloudConfigApiStandIn StartApi()
        {
            var api = new CloudConfigApiStandIn(
                "{\"Status\":{\"Success\":true},\"Value\":{\"ProjectId\":\"6f1c1f0e-2b7a-4a43-9d55-0a3c0d1d2e11\",\"UserId\":\"old\",\"Migrate\":true,\"EnabledCloudConfig\":true}}");
            var settings = ApplicationConfiguration.GetConfiguration();
            settings.WebApiServiceUrl = $"http://127.0.0.1:{api.Port}/api/CloudConfig";
            settings.ProjectId = Guid.Parse("6f1c1f0e-2b7a-4a43-9d55-0a3c0d1d2e11");
            return api;
        }

        [Fact]
        public void PendingSwitchIsReadFromTheWebApi()
        {
            var result = new ServiceController().CheckMigrateOutlookProfileFlagAsync("old.user@example.test");

            Assert.True(result.Success, result.Message);
            Assert.True(result.Value.Migrate);
            Assert.Contains(Api.Requested, r => r.StartsWith("/api/CloudConfig/GetSettings?projectId=6f1c1f0e-2b7a-4a43-9d55-0a3c0d1d2e11&userId=old.user@example.test"));
        }

        [Fact]
        public void PendingSwitchAsksForAPlusAddressedUserUnchanged()
        {
            var result = new ServiceController().CheckMigrateOutlookProfileFlagAsync("old.user+tag@example.test");

            Assert.True(result.Success, result.Message);
            Assert.Contains(Api.Requested, r => r.EndsWith("&userId=old.user%2Btag@example.test"));
        }

        [Fact]
        public void ProfileMigrationBuildsTheDefaultProfileFromAutodiscover()
        {
            var migrator = new OutlookProfileMigrator(15);

            var status = migrator.MigrateOutlook("new.user@example.test", "Secret1", "example.test", "Office365", "old.user@example.test");

            Assert.Equal(StatusOfMigration.MigrationCompleted, status);
            var profile = new Profiles().DefaultProfile;
            Assert.Equal("Office365", profile.Name);
            Assert.Equal("new.user@example.test", profile.GlobalProfSect[PR_PROVIDER_DISPLAY_W]);
            Assert.Equal("mail.example.test", profile.GlobalProfSect[PR_ROH_PROXY_SERVER_W]);
            Assert.Equal(43L, Convert.ToInt64(profile.GlobalProfSect[PR_ROH_FLAGS]));
            Assert.Equal("Office3651", AccountMigrator.GetNewProfileName("Office365"));
        }

        [Fact]
        public void ProfileMigrationRefusesUnknownUsersAndReportsFailures()
        {
            var migrator = new OutlookProfileMigrator(15);

            Assert.Equal(StatusOfMigration.IncorrectCredentials,
                migrator.MigrateOutlook("nobody@example.test", "Secret1", "example.test", "Office365", "old.user@example.test"));
            Assert.Equal(StatusOfMigration.Error,
                migrator.MigrateOutlook("new.user@example.test", "wrong", "example.test", "Office365", "old.user@example.test"));
            Assert.Equal(0, new Profiles().Count);
            Assert.Contains(Api.Posted, p => p.Contains("\"Action\":" + (int)ActionType.MigrationError) && p.Contains("old.user@example.test"));
        }

        [Fact]
        public void ZipperZipsTheBundleAndUnzipsTheSameFiles()
        {
            var wix = Directory.CreateDirectory(Path.Combine(_data, "wix")).FullName;
            var bundle = Directory.CreateDirectory(Path.Combine(_data, "cc")).FullName;
            Directory.CreateDirectory(Path.Combine(bundle, "Resources"));
            foreach (var name in new[] { "ExitInstallDialog.wxs", "InstallDirectoryDialog.wxs", "Product.wxs" })
                File.WriteAllText(Path.Combine(wix, name), name);
            var names = new[] { "CredentialManagement.dll", "Interop.Redemption.dll", "Interop.ProfMan.dll", "Microsoft.Exchange.WebServices.dll",
                "Newtonsoft.Json.dll", "ProfMan.dll", "ProfMan64.dll", "Redemption.dll", "Redemption64.dll", "stdole.dll", "RestSharp.dll",
                "System.Threading.dll", @"Resources\melvevia.ico", @"Resources\294.gif", @"Resources\installer_banner.bmp",
                @"Resources\installer_splash.bmp", @"Resources\EULA.rtf", "OutlookConfig.exe", "OutlookConfig.exe.config",
                "CloudConfig.Common.dll", "NLog.dll", "NLog.config", "CloudConfig.Runner.exe", "CloudConfig.Wrapper32.exe", "CloudConfig.Wrapper64.exe" };
            foreach (var name in names)
                File.WriteAllText(Path.Combine(bundle, name), "content of " + name);
            var zipper = typeof(global::CloudConfig.Zipper.Program).Assembly.Location;
            var current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = _data;
            try
            {
                AppDomain.CurrentDomain.ExecuteAssembly(zipper, new[] { "mode=zip", "wixfolder=" + wix, "cloudconfigfolder=" + bundle });
                AppDomain.CurrentDomain.ExecuteAssembly(zipper, new[] { "mode=unzip", "zipfile=CloudConfig.Install.zip", "unzipdestination=" + Path.Combine(_data, "out") });
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }

            var unzipped = Directory.GetFiles(Path.Combine(_data, "out")).Select(Path.GetFileName).ToList();
            Assert.Equal(names.Length + 3, unzipped.Count);
            Assert.Equal("content of NLog.config", File.ReadAllText(Path.Combine(_data, "out", "NLog.config")));
        }

        [Fact]
        public void RunnerLogsAMissingHelper()
        {
            var memory = new MemoryTarget { Layout = "${level} ${message}" };
            var previous = LogManager.Configuration;
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(memory);
            LogManager.Configuration = config;
            try
            {
                global::CloudConfig.Runner.Program.Main(new string[0]);
            }
            finally
            {
                LogManager.Configuration = previous;
            }

            Assert.Contains(memory.Logs, l => l.StartsWith("Error Wrapper file") && l.Contains("CloudConfig.Wrapper") && l.EndsWith("not found"));
        }
    }
}
