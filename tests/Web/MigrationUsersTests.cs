using mireza.Migration.Core;
using PoweredBy.Web.Controllers;
using Tests.Data;
using Tests.Google;

namespace Tests.Web
{
    /// <summary>
    /// X5 migration users: the users page (UsersController) over the domain's UserManager and the
    /// migration items of the platform database (PostgreSQL).
    /// </summary>
    [Collection("Portal and service")]
    public class MigrationUsersTests
    {
        private readonly PortalService _service;

        public MigrationUsersTests(PortalService service) { _service = service; }

        /// <summary>Puts a users file where the portal's upload (FileUploadController) puts it and returns the relative path the upload answers.</summary>
        private static string Upload(Guid configurationId, string content)
        {
            var relative = Path.Combine(configurationId.ToString(), Guid.NewGuid().ToString(), "users.csv");
            var path = Path.Combine(new mireza.Migration.Core.StorageLocationManager.StorageLocationManager().GetTempFolder(false), relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return relative;
        }

        /// <summary>
        /// X5 import from a file: the uploaded CSV becomes the configuration's migration items
        /// (the uploaded file is removed), which the page's grid then selects and deletes; a
        /// second import replaces the list with its users only.
        /// </summary>
        [Fact]
        public void Uploaded_users_file_becomes_the_migration_items_of_the_configuration()
        {
            var portal = Portal.Of(StatsProcessorTests.NewMainDatabase(),
                new Configuration { MigrationPlatform = MigrationPlatformExport.Imap, MigrationPlatformImport = MigrationPlatformImport.AmazonStorage });
            var page = WebFakes.Controller<UsersController>(portal.Users, portal.Web, portal.Cache, portal.Configurations);
            const string header = "Migrate;ExportObjectType;ImportObjectType;ExportName;ImportName;MigrateMail\n";

            var first = Upload(portal.ConfigurationId, header + "true;Mailbox;Mailbox;ann@source.test;ann@target.test;true\nfalse;Mailbox;Mailbox;bob@source.test;bob@target.test;false\n");
            var imported = page.ImportUsersFromFile(first);

            Assert.True(imported.Status.Success, imported.Status.Message);
            var stored = portal.Items.GetByConfigurationId(portal.ConfigurationId).OrderBy(i => i.ExportName).ToList();
            Assert.Equal(new[] { ("ann@source.test", "ann@target.test", true, true), ("bob@source.test", "bob@target.test", false, false) },
                stored.Select(i => (i.ExportName, i.ImportName, i.Migrate, i.Mail)));
            Assert.False(File.Exists(Path.Combine(new mireza.Migration.Core.StorageLocationManager.StorageLocationManager().GetTempFolder(false), first)));

            // The page's grid: bob is chosen for migration (the page answers the count to migrate), ann is deleted.
            var changed = page.MigratePropertyChange(new MigrationChangeModel { Ids = new List<int> { stored[1].Id }, Migrate = true });
            Assert.Equal(2, changed.Value);
            Assert.True(page.DeleteUsers(new List<int> { stored[0].Id }).Status.Success);
            Assert.Equal(new[] { ("bob@source.test", true) }, portal.Items.GetByConfigurationId(portal.ConfigurationId).Select(i => (i.ExportName, i.Migrate)));

            Assert.True(page.ImportUsersFromFile(Upload(portal.ConfigurationId, header + "true;Mailbox;Mailbox;cid@source.test;cid@target.test;true\n")).Status.Success);
            Assert.Equal(new[] { "cid@source.test" }, portal.Items.GetByConfigurationId(portal.ConfigurationId).Select(i => i.ExportName));
        }

        /// <summary>
        /// X5 import from the source: the page asks the started service (tools service over gRPC)
        /// to read the users of the configuration's Google Workspace source (the stand-in
        /// accounts) in the background, reports the import as running until it ends, and the
        /// users become the configuration's migration items.
        /// </summary>
        [Fact]
        public async Task Users_of_the_source_are_imported_by_the_service()
        {
            var source = GoogleWorkerTests.GoogleSource(_service.StandInFolder, "ann@source.test");
            source.MigrationPlatformImport = MigrationPlatformImport.AmazonStorage;
            source.AmazonStorageDomainNameImport = "target.test";
            var portal = Portal.Of(_service.Database, source);
            var page = WebFakes.Controller<UsersController>(portal.Users, portal.Web, portal.Cache, portal.Configurations, _service.Clients(),
                new PoweredBy.Web.Utils.ServiceCaller(portal.Cache));

            var started = page.ImportUsersFromSource(true);

            Assert.True(started.Status.Success, started.Status.Message + "\n" + _service.Service.Log());
            var running = true;
            for (var i = 0; i < 60 && running; i++)
            {
                await Task.Delay(1000);
                running = page.CheckIsImportUsersFromSourceInProgress().Value;
            }
            Assert.False(running, _service.Service.Log());
            var items = portal.Items.GetByConfigurationId(portal.ConfigurationId).Select(item => item.ExportName).ToList();
            Assert.True(items.Contains("ann@source.test") && items.Contains("admin@source.test"), string.Join(", ", items) + "\n" + _service.Service.Log());
        }
    }
}
