using Google.Apis.Drive.v2;
using Google.Apis.LocalStandIn;
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.Models;
using Tests.Data;
using Tests.Google;

namespace Tests.Service
{
    /// <summary>
    /// M13: the folder explorer (077 FolderExplorerService) that the portal calls on the primary
    /// service, over the gRPC channel of the started service program.
    /// </summary>
    [Collection("Google stand-in")]  // the Google stand-in folder (LocalStandInSettings.Root), one per process at a time
    public class FolderExplorerServiceTests
    {
        /// <summary>
        /// A Google Drive source: the folders of the user's My Drive (the stand-in of
        /// GoogleWorkerTests, kept in the folder GOOGLE_STANDIN_ROOT names) are listed from the root
        /// by the explorer the service builds for the stored configuration and user.
        /// </summary>
        [Fact]
        public async Task ListFolders_GoogleDriveSource_ListsTheFoldersOfTheUsersMyDrive()
        {
            var folder = Path.Combine(Path.GetTempPath(), "explorer-m13-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var source = GoogleWorkerTests.GoogleSource(folder, "ann@source.test");
                var ann = new DriveService(new global::Google.Apis.Services.BaseClientService.Initializer
                {
                    HttpClientInitializer = new mireza.Migration.Google.Auth.CredentialHttpInitializer(new mireza.Migration.Google.Auth.ServiceAccountCredentialArguments { UserId = "ann@source.test" })
                });
                foreach (var title in new[] { "Plans", "Reports" })
                {
                    ann.Files.Insert(new global::Google.Apis.Drive.v2.Data.File { Title = title, MimeType = "application/vnd.google-apps.folder" }).Execute();
                }

                var database = StatsProcessorTests.NewMainDatabase();
                using (var service = await MigrationServiceTests.RunningService.Start(database, new Dictionary<string, string> { ["GOOGLE_STANDIN_ROOT"] = LocalStandInSettings.Root }))
                {
                    source.MigrationPlatform = MigrationPlatformExport.GoogleDrive;
                    source.MigrationPlatformImport = MigrationPlatformImport.AmazonStorage; // gives the configuration its import domain
                    source.AmazonStorageDomainNameImport = "target.test";
                    var stored = ToolsServiceTests.StoreConfiguration(database, source);
                    var explorer = GrpcServiceProxy<IFolderExplorerService, IFolderExplorerService>.Create(
                        new GrpcServiceExecuter("127.0.0.1:" + GrpcServicePortsConfig.Load().PrimaryServicePort, TimeSpan.FromSeconds(60)));

                    var result = await explorer.ListFoldersAsync(new ListFoldersRequest
                    {
                        ConfigurationId = stored.ConfigurationId, ApplicationName = stored.ApplicationName, CustomerId = stored.CustomerId, UserId = stored.UserId,
                        User = "ann@source.test", UserType = UserType.User, IsSource = true, PageNumber = 1, PageSize = 50
                    });

                    Assert.True(result?.Items != null, service.Log());
                    Assert.Equal(new[] { "Plans", "Reports" }, result.Items.Select(f => f.Name).OrderBy(n => n));
                }
            }
            finally
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// One user's source browser, then (within the cache's one-second window) a destination
        /// request of the same configuration: the destination side answers (its platform, Amazon S3,
        /// has no browser) instead of the cached source browser listing the source's folders.
        /// </summary>
        [Fact]
        public async Task ListFolders_SourceThenDestinationForOneUser_DestinationGetsNoSourceBrowser()
        {
            var folder = Path.Combine(Path.GetTempPath(), "explorer-sides-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Plans"));
            try
            {
                var database = StatsProcessorTests.NewMainDatabase();
                using (var service = await MigrationServiceTests.RunningService.Start(database))
                {
                    var stored = ToolsServiceTests.StoreConfiguration(database, new Configuration
                    {
                        MigrationPlatform = MigrationPlatformExport.FileSystem, MigrationPlatformImport = MigrationPlatformImport.AmazonStorage, AmazonStorageDomainNameImport = "target.test"
                    });
                    var explorer = GrpcServiceProxy<IFolderExplorerService, IFolderExplorerService>.Create(
                        new GrpcServiceExecuter("127.0.0.1:" + GrpcServicePortsConfig.Load().PrimaryServicePort, TimeSpan.FromSeconds(60)));
                    ListFoldersRequest Request(bool isSource) => new ListFoldersRequest
                    {
                        ConfigurationId = stored.ConfigurationId, ApplicationName = stored.ApplicationName, CustomerId = stored.CustomerId, UserId = stored.UserId,
                        User = "ann@source.test", UserType = UserType.User, IsSource = isSource, FolderId = folder, PageNumber = 1, PageSize = 50
                    };

                    Assert.Equal(new[] { "Plans" }, (await explorer.ListFoldersAsync(Request(true))).Items.Select(f => f.Name));
                    var refused = await Assert.ThrowsAsync<global::Grpc.Core.RpcException>(() => explorer.ListFoldersAsync(Request(false)));
                    Assert.Contains("doesn't support", refused.Status.Detail);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// A file system source (007 FileSystemFolderExplorer, as the service builds it): the
        /// subfolders of a folder are listed even where a folder's security descriptor cannot be
        /// read (FolderNode2.CreateNode; Mono reads none).
        /// </summary>
        [Fact]
        public async Task ListFolders_FileSystemSource_ListsTheSubfoldersOfAFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "explorer-fs-" + Guid.NewGuid().ToString("N"));
            foreach (var name in new[] { "Plans", "Reports" })
            {
                Directory.CreateDirectory(Path.Combine(folder, name));
            }
            try
            {
                var result = await new mireza.Migration.FileSystem.FileSystemFolderExplorer("ann@source.test").ListFoldersAsync(folder, null, 1, 50);

                Assert.Equal(new[] { "Plans", "Reports" }, result.Items.Select(f => f.Name).OrderBy(n => n));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
