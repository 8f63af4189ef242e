using System.Diagnostics;
using MelveVia.Grpc.Clients;
using mireza.Common;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using Tests.Data;
using Tests.Programs;

namespace Tests.Service
{
    /// <summary>
    /// M14: the portal's request to build a project's Cloud Config installer (IMigrationService.
    /// GenerateCloudConfigMsi) goes over gRPC to the primary (IPrimaryMigrationService) and its CloudConfigBuildManager:
    /// the install bundle that the 074 zipper packed (CloudConfigBuild.zip beside the service) is
    /// unzipped by the zipper, the WiX tools of %MirezaHome%\mireza (their stand-in, stubs/WixToolset)
    /// harvest and build it, and the installer is recorded in the platform database, so that a second
    /// request for the same project, name and address is answered with the same file.
    /// </summary>
    public class CloudConfigBuildTests
    {
        [Fact]
        public async Task GenerateCloudConfigMsi_BuildsTheInstallerOnceFromTheZippedBundle()
        {
            var home = Path.Combine(Path.GetTempPath(), "m14-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            var database = StatsProcessorTests.NewMainDatabase();
            using (var service = await MigrationServiceTests.RunningService.Start(database, new Dictionary<string, string> { ["MirezaHome"] = home }))
            {
                // The WiX tools' folder is the service's own, where the build placed the stand-in.
                Process.Start("ln", $"-s \"{service.Folder}\" \"{Path.Combine(home, "mireza")}\"").WaitForExit();
                PackBundle(service.Folder);

                var parameters = new GenerateCloudConfigMsiParameters
                {
                    ProjectId = Guid.NewGuid(), MsiName = "CloudConfig", WebApiServiceUrl = "http://127.0.0.1:18090/Project/api/", Token = "project-token"
                };
                // The portal's client of the primary (the one CloudConfigAdministrationController.GenerateMsi calls).
                var primary = new GrpcClientsFactory(new MasterRegistryRepositoryPostgre(database, new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000))))
                    .BuildMigrationServiceClient();

                var built = primary.GenerateCloudConfigMsi(parameters);

                Assert.True(built.Status == GenerateCloudConfigMsiStatus.Ok && File.Exists(built.InstallerPath), built.Status + "\n" + service.Log());
                using (var installer = Ionic.Zip.ZipFile.Read(built.InstallerPath))
                {
                    var names = installer.Entries.Select(e => e.FileName).ToList();
                    Assert.Contains("Product.wxs", names);
                    Assert.Contains("OutlookConfig.exe", names);
                    Assert.Contains($"Product.{parameters.ProjectId}.wxs", names);
                    // The harvested fragment defines the address that the installed program calls.
                    using (var fragment = new StreamReader(installer[$"Product.{parameters.ProjectId}.wxs"].OpenReader()))
                        Assert.Contains($"ApiServiceUrl=\"{parameters.WebApiServiceUrl}\"", fragment.ReadToEnd());
                }

                var again = primary.GenerateCloudConfigMsi(parameters);
                Assert.Equal(built.FileId, again.FileId);
                Assert.Equal(built.InstallerPath, again.InstallerPath);
            }
        }

        /// <summary>
        /// The install bundle as the 074 zipper packs it (mode=zip: the WiX sources and the Cloud
        /// Config program files), shipped beside the service program as CloudConfigBuild.zip.
        /// </summary>
        private static void PackBundle(string serviceFolder)
        {
            var sources = Path.Combine(serviceFolder, "bundle");
            Directory.CreateDirectory(Path.Combine(sources, "Resources"));
            foreach (var wxs in new[] { "ExitInstallDialog.wxs", "InstallDirectoryDialog.wxs", "Product.wxs" })
                File.WriteAllText(Path.Combine(sources, wxs), "<Wix xmlns=\"http://schemas.microsoft.com/wix/2006/wi\"><Fragment Id=\"" + Path.GetFileNameWithoutExtension(wxs) + "\" /></Wix>");
            foreach (var name in new[] { "CredentialManagement.dll", "Interop.Redemption.dll", "Interop.ProfMan.dll", "Microsoft.Exchange.WebServices.dll",
                "Newtonsoft.Json.dll", "ProfMan.dll", "ProfMan64.dll", "Redemption.dll", "Redemption64.dll", "stdole.dll", "RestSharp.dll",
                "System.Threading.dll", @"Resources\melvevia.ico", @"Resources\294.gif", @"Resources\installer_banner.bmp",
                @"Resources\installer_splash.bmp", @"Resources\EULA.rtf", "OutlookConfig.exe", "OutlookConfig.exe.config",
                "CloudConfig.Common.dll", "NLog.dll", "NLog.config", "CloudConfig.Runner.exe", "CloudConfig.Wrapper32.exe", "CloudConfig.Wrapper64.exe" })
                File.WriteAllText(Path.Combine(sources, name), "content of " + name);

            var zip = ProgramProcess.Run(Path.Combine(serviceFolder, "CloudConfig.Zipper.exe"), $"mode=zip \"wixfolder={sources}\" \"cloudconfigfolder={sources}\"");
            Assert.True(zip.ExitCode == 0, zip.Output);
            // Beside the built program: the service finds the bundle beside its engine, whose links Mono follows.
            File.Copy(Path.Combine(serviceFolder, "CloudConfig.Install.zip"), Path.Combine(Path.GetDirectoryName(ProgramProcess.Find("MigrationService", "MelveVia.MigrationService.exe")), "CloudConfigBuild.zip"), true);
        }
    }
}
