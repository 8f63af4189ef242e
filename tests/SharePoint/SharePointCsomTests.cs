using System.Text;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;

namespace Tests.SharePoint
{
    /// <summary>
    /// Jobs W2 and W3 through the SharePoint connector's own client (OneDriveCsomClient, as
    /// OneDriveSharePointObjectFactory builds it for the exporter and the importer) against the
    /// SharePoint stand-in, which keeps sites, libraries, folders and files under
    /// STANDIN_DATA_FOLDER. The resolver is the on-premise one (network credentials), the sign-in
    /// the stand-in can serve here.
    /// </summary>
    public class SharePointCsomTests : IDisposable
    {
        private const string Host = "sp.corp.test";
        private const string Site = "https://" + Host + "/sites/hr";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "sp-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousStandIn = Environment.GetEnvironmentVariable("STANDIN_DATA_FOLDER");
        private readonly Configuration _configuration;

        public SharePointCsomTests()
        {
            Directory.CreateDirectory(_folder);
            Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", Path.Combine(_folder, "standin"));
            _configuration = new Configuration
            {
                ConfigurationName = "sp-tests",
                MigrationPlatform = MigrationPlatformExport.SharePoint2016,
                SharePointOnPremiseAdminNameExport = "spadmin",
                SharePointOnPremiseAdminPasswordExport = "secret",
                SharePointOnPremiseDomainNameExport = "CORP",
                SharePointOnPremiseTeamSiteUrlExport = "https://" + Host,
                SharePointOnPremiseRetryCountExport = 0,
                SharePointOnPremiseTimeoutExport = 60000,
                SharePointOnPremiseBatchSizeExport = 100,
            };
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", _previousStandIn);
        }

        private IOneDriveCsom Csom() =>
            new OneDriveSharePointObjectFactory(new ConfigurationResolver(_configuration, true, false)).CreateOneDriveCsom();

        /// <summary>Uploads the files into a new library, each under its folder, as the importer does.</summary>
        private InternalSharePointList Import(IOneDriveCsom csom, string library, IDictionary<string, string> files)
        {
            var list = csom.CreateDocumentLibrary(Site, library, true, false);
            foreach (var folder in files.Keys.Select(k => k.Split('/')[0]).Distinct())
            {
                csom.CreateFolder(Site, list.ServerRelativeUrl + "/" + folder);
            }

            foreach (var file in files)
            {
                var bytes = Encoding.UTF8.GetBytes(file.Value);
                using (var stream = new MemoryStream(bytes))
                {
                    var name = file.Key.Split('/')[1];
                    csom.UploadFileChunk(Site, new InternalDocument { Id = file.Key, FileName = name, FileSize = bytes.Length },
                        stream, null, list.ServerRelativeUrl + "/" + file.Key, Guid.NewGuid(), null, null);
                }
            }

            return list;
        }

        private static readonly Dictionary<string, string> Files = new Dictionary<string, string>
        {
            { "Reports/q1.txt", "first quarter" },
            { "Reports/q2.txt", "second quarter" },
            { "Minutes/board.txt", "board minutes" },
        };

        [Fact]
        public void Import_FilesInTwoFoldersLandInTheSharePointStandIn()
        {
            var list = Import(Csom(), "Imported Documents", Files);

            var libraryDir = Path.Combine(_folder, "standin", "SharePoint", Host, "sites", "hr", "Imported Documents");
            Assert.Equal("/sites/hr/Imported Documents", list.ServerRelativeUrl);
            foreach (var file in Files)
            {
                Assert.Equal(file.Value, File.ReadAllText(Path.Combine(libraryDir, file.Key.Replace('/', Path.DirectorySeparatorChar))));
            }
        }

        /// <summary>A file over one 10 MB chunk, read from a stream that returns short reads as
        /// network streams do, is uploaded chunk by chunk with only the bytes read.</summary>
        [Fact]
        public void Import_LargeFileFromShortReadsLandsWhole()
        {
            var csom = Csom();
            var list = csom.CreateDocumentLibrary(Site, "Large Documents", true, false);
            var bytes = new byte[13485760];
            new Random(7).NextBytes(bytes);
            using (var stream = new ShortReadStream(bytes, 4000000))
            {
                csom.UploadFileChunk(Site, new InternalDocument { Id = "big", FileName = "big.bin", FileSize = bytes.Length },
                    stream, null, list.ServerRelativeUrl + "/big.bin", Guid.NewGuid(), null, null);
            }

            var written = File.ReadAllBytes(Path.Combine(_folder, "standin", "SharePoint", Host, "sites", "hr", "Large Documents", "big.bin"));
            Assert.Equal(bytes.Length, written.Length);
            Assert.True(bytes.SequenceEqual(written));
        }

        private sealed class ShortReadStream : MemoryStream
        {
            private readonly int _most;
            public ShortReadStream(byte[] bytes, int most) : base(bytes) { _most = most; }
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, _most));
        }

        /// <summary>
        /// The import's library setup (SharePointLibraryManager.CheckCreateRequiredFields) adds the
        /// migration's note columns to the library, each with a GUID as its field id.
        /// </summary>
        [Fact]
        public void Import_LibrarySetupAddsTheMigrationColumnsWithGuidIds()
        {
            var csom = Csom();
            var list = csom.CreateDocumentLibrary(Site, "Column Documents", true, false);
            var manager = new SharePointLibraryManager(_configuration, null, new UserConfiguration(_configuration), csom);
            manager.Initialise(Site);

            manager.CheckCreateRequiredFields(list.Id);

            var info = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(_folder, "standin", "SharePoint", Host, "sites", "hr", "Column Documents", "_list.json")));
            var schema = System.Xml.Linq.XElement.Parse((string)info["Fields"]["CloudmigrationJobId"]["SchemaXml"]);
            Assert.True(Guid.TryParse((string)schema.Attribute("ID"), out _), schema.ToString());
        }

        /// <summary>An on-premise download finds a file whose name has a plus sign.</summary>
        [Fact]
        public void Download_OnPremiseFileWithPlusSignInName()
        {
            var csom = Csom();
            var list = Import(csom, "Plus Documents", new Dictionary<string, string> { { "Reports/q1+q2.txt", "half year" } });

            using (var stream = csom.DownloadFileFromSharePoint(Site,
                new InternalDocument { Id = "q", StreamLocation = "https://" + Host + list.ServerRelativeUrl + "/Reports/q1+q2.txt" }, UserType.User, null))
            using (var reader = new StreamReader(stream))
            {
                Assert.Equal("half year", reader.ReadToEnd());
            }
        }

        /// <summary>
        /// The environment scan (029 SharePointReportServiceReader through GetAllFilesFolders) hands
        /// every folder and file of a library to the report handler, which returns true only to stop.
        /// </summary>
        [Fact]
        public void Scan_ReportHandlerSeesEveryItemOfTheLibrary()
        {
            var csom = Csom();
            var list = Import(csom, "Scanned Documents", Files);
            var seen = new List<string>();

            csom.GetAllFilesFolders(new GetAllLibraryItemsArgs(_configuration, list.Id.ToString(), Site)
            {
                Library = list,
                SharePointDocumentLibrary = new SharePointDocumentLibrary { Id = list.Id.ToString(), Name = "Scanned Documents" },
                ListServerRelativeUrl = list.ServerRelativeUrl,
                UserId = "scan",
                IsEnvironmentScan = true,
                UserContext = new mireza.Migration.Core.EnvironmentScan.SharePoint.SharePointScanProcessUserContext(),
                ProcessReportItem = (library, item, context) => { seen.Add(item.Name); return false; },
            });

            Assert.Equal(new[] { "Minutes", "Reports", "board.txt", "q1.txt", "q2.txt" }, seen.OrderBy(name => name, StringComparer.Ordinal));
        }

        /// <summary>
        /// The Migration API import's manifest (040 MigrationApiManifestBuilder on containers that the
        /// Office 365 container manager provisions through the CSOM client): the manifest of a container
        /// handed to the job manager is well-formed XML holding the item's objects. The job manager
        /// (the product's) is not started: its upload needs an Azure queue, which is not here.
        /// </summary>
        [Fact]
        public void MigrationApi_ManifestHandedToTheJobManagerIsWellFormed()
        {
            _configuration.StorageLocation = mireza.Common.StorageLocation.OtherFolder;
            _configuration.StorageLocationFolder = _folder;
            FolderStructure.CreateRequiredFolders(_configuration, false); // the temp folder of the manifest, as a run makes it
            var csom = Csom();
            var retry = new mireza.Common.RetryExecuterBase(new mireza.Common.RetryExecuterManualConfiguration(0, 0, 0));
            var containers = new mireza.Migration.SharePoint.MigrationApi.AzureContainerQueueOffice365Manager(_configuration, csom,
                new mireza.Migration.SharePoint.MigrationApi.AzureServiceWrapper.AzureServiceWrapperO365(null, null, null), retry);
            containers.SetCurrentSite(Site);
            var builder = new mireza.Migration.SharePoint.MigrationApi.MigrationApiManifestBuilder(containers, 1000000, 100);
            builder.SetConfiguration(new mireza.Migration.SharePoint.MigrationApi.MigrationApiConfiguration(Site)
                { ListServerRelativePath = "/sites/hr/Docs", ListServerRelativePathLastSegment = "Docs", WebId = Guid.NewGuid(), ListId = Guid.NewGuid() });
            var jobs = new mireza.Migration.SharePoint.MigrationApi.MigrationApiJobManager(new ConfigurationResolver(_configuration, true, false), null, containers,
                DbAccessFactory.Create(_configuration, typeof(InternalSharePointMigrationApiImportJob), "sp-jobs", true, true, false), csom, retry, "sp-jobs");
            builder.Initialise(jobs);

            var container = builder.GetCreateManifestContainer(true, 0, "folder-1", false);
            builder.RecordItem("folder-1", 200);
            builder.Containers.Add(new mireza.Migration.SharePoint.MigrationApi.Models.PackageWrapper
            {
                Container = container,
                ManifestArguments = new mireza.Migration.SharePoint.MigrationApi.Models.ManifestArguments
                {
                    SpObjectType = mireza.Migration.SharePoint.DeploymentManifest.SPObjectType.SPFolder, IsFolder = true, OriginalLocation = "folder-1",
                    Id = Guid.NewGuid().ToString(), ListItemUniqueId = Guid.NewGuid().ToString(), ParentFolderId = Guid.NewGuid().ToString(),
                    Name = "Reports", Path = "Reports", TimeCreated = DateTime.UtcNow, TimeLastModified = DateTime.UtcNow,
                },
            });
            builder.Close(() => { });

            var manifest = System.Xml.Linq.XDocument.Load(container.ManifestTempFile);
            Assert.Contains(manifest.Root.Elements(System.Xml.Linq.XName.Get("SPObject", "urn:deployment-manifest-schema")), e => (string)e.Attribute("ObjectType") == "SPFolder");
        }
    }
}
