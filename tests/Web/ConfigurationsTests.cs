using System.Web.Http.Controllers;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Localization;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Web.Controllers;
using PoweredBy.Web.Controllers.Connections;
using PoweredBy.Web.Controllers.ZenroVoApi;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Common;
using PoweredBy.Web.Models.Connections.Batches;
using PoweredBy.Web.Models.EnvironmentScan;
using PoweredBy.Web.Models.Projects;
using PoweredBy.Web.Utils;
using PoweredBy.Web.ZenroVoApi;

namespace Tests.Web
{
    /// <summary>
    /// The configurations of a project on a platform database made by the product's scripts
    /// (MainSqlDbManagerPostgre.EnsureDbUpToDate), through the portal's pages and the automation
    /// API; the migration states come from the started migration service.
    /// </summary>
    [Collection("Portal and service")]
    public class ConfigurationsTests
    {
        private readonly PortalService _service;

        public ConfigurationsTests(PortalService service) { _service = service; }

        /// <summary>
        /// An Exchange source and destination connection of the customer saved by the connection
        /// page (ConnectionsExchangeController), paired in the project.
        /// </summary>
        internal static (int Source, int Destination) Connect(PostgreConnectionFactory database, Guid customerId, Guid projectId, Guid userId, string destinationDomain)
        {
            var connections = new PlatformConnectionRepositoryPostgre(database, Portal.Retry());
            var page = new ConnectionsExchangeController(WebFakes.Web(database, new UserContext { CustomerId = customerId, UserId = userId }, new Dictionary<string, object>
            {
                ["ConnectionEncryption"] = new PoweredBy.Common.EncryptionManager.ConnectionEncryption(),
                ["PlatformConnectionRepository"] = connections,
            }));
            var source = page.Post(new ConnectionDetailsExchangeModel { Name = "Exchange 2016", DomainName = "source.test", ConnectionType = PlatformConnectionType.Source, SelectedExchangeVersion = ExchangeVersion.MicrosoftExchange2016 }).Value;
            var destination = page.Post(new ConnectionDetailsExchangeModel { Name = "Exchange 2013", DomainName = destinationDomain, ConnectionType = PlatformConnectionType.Destination, SelectedExchangeVersion = ExchangeVersion.MicrosoftExchange2013 }).Value;
            new ProjectConnectionRepositoryPostgre(database, Portal.Retry()).Insert(new ProjectConnectionEntry
            {
                ProjectId = projectId, SourceConnectionId = source, DestinationConnectionId = destination, CreatedBy = userId, CreatedOn = DateTime.UtcNow
            });
            return (source, destination);
        }

        private Portal NewPortal()
        {
            var portal = Portal.Of(_service.Database, MigrationControlTests.ImapToS3(), new Dictionary<string, object>
            {
                ["ConfigurationFileRepository"] = new ConfigurationFileRepositoryPostgre(_service.Database, Portal.Retry()),
            });
            foreach (var name in new[] { "ann", "bob" })
                portal.Items.Insert(new MigrationItem { ConfigurationId = portal.ConfigurationId, ExportName = name, ImportName = name + "@target.test", Password = "", Mail = true, Migrate = true }, portal.Context.UserId);
            portal.User.CurrentUser.ConfigurationInfo.ProjectId = portal.ProjectId;
            return portal;
        }

        /// <summary>
        /// X5 and X3: the users page makes a batch of the chosen users under the configuration
        /// (CreateBatchConfiguration, with the configuration's files); the projects page lists the
        /// configuration with its batch (and the batches under it), asks the service for the states
        /// of both, archives the project, and deletes the configuration with its batch, items and
        /// files.
        /// </summary>
        [Fact]
        public async Task Batch_of_chosen_users_is_listed_with_its_configuration_and_deleted_with_it()
        {
            Localizer.Init(new AdminUsersTests.Texts());
            var portal = NewPortal();
            var files = new ConfigurationFileRepositoryPostgre(_service.Database, Portal.Retry());
            files.Insert(new ConfigurationFile { ConfigurationId = portal.ConfigurationId, Name = "mapping.csv", Data = new byte[] { 1, 2, 3 } }, portal.Context.UserId);
            var bob = portal.Items.GetByConfigurationId(portal.ConfigurationId).Single(i => i.ExportName == "bob");
            var clients = _service.Clients();
            var users = WebFakes.Controller<UsersController>(portal.Users, portal.Web, portal.Cache, portal.Configurations);

            var created = users.CreateBatchConfiguration(new BatchCreateModel { Ids = new List<int> { bob.Id }, ConfigurationName = "Bob's batch", Tags = "vip", BatchConfigurationType = MigrationItemsBatchType.Custom });
            Assert.True(created.Status.Success, created.Status.Message);
            var batch = portal.Configurations.GetById(created.Value);
            Assert.Equal((portal.ConfigurationId, "Bob's batch", "vip"), (batch.ParentId.Value, batch.Name, batch.Tags));
            Assert.Equal(new[] { "bob" }, portal.Items.GetByConfigurationId(batch.Id).Select(i => i.ExportName));
            Assert.Equal(2, portal.Items.GetByConfigurationId(portal.ConfigurationId).Count());
            Assert.Equal(new byte[] { 1, 2, 3 }, Assert.Single(files.GetConfigurationFiles(batch.Id)).Data);
            Assert.NotNull(ConfigurationUtils.DeserializeConfiguration(batch.Configuration, batch.Id));
            Assert.False(users.CreateBatchConfiguration(new BatchCreateModel { Ids = new List<int> { bob.Id }, ConfigurationName = "BOB'S BATCH" }).Status.Success);

            var projects = WebFakes.Controller<ProjectsController>(portal.Config(clients), portal.Data(), portal.Users, clients, portal.Web, portal.Cache, _service.Database);
            var list = projects.GetProjectConfigurations(new ProjectConfigurationsDataTableParameters { ProjectId = portal.ProjectId, ProjectType = ProjectConfigurationType.All, DisplayLength = 10 });
            Assert.True(list.Status.Success, list.Status.Message);
            var listed = Assert.Single(list.Value.Items);
            Assert.Equal((portal.ConfigurationId, true), (listed.Id, listed.IsNew));
            var children = projects.GetChildConfigurations(new ParentConfigurationWithChildsDataTableParameters { ConfigurationId = portal.ConfigurationId, ProjectType = ProjectConfigurationType.All, DisplayLength = 10 });
            Assert.True(children.Status.Success, children.Status.Message);
            Assert.Equal(new[] { batch.Id, portal.ConfigurationId }.OrderBy(id => id), children.Value.Items.Select(c => c.Id).OrderBy(id => id));
            // The state of the configuration and its batch comes from the service (which answers a never started one as Uninitialized).
            Assert.True(projects.CheckConfigurationState(portal.ConfigurationId).Status.Success);
            var archived = projects.AddProjectToArchive(portal.ProjectId);
            Assert.True(archived.Status.Success, archived.Status.Message);
            Assert.True(portal.Projects.GetById(portal.ProjectId).IsArchived);

            var deleted = await projects.DeleteConfiguration(new DeleteConfigurationParameters { ConfigurationId = portal.ConfigurationId });
            Assert.True(deleted.Status.Success);
            Assert.Null(portal.Configurations.GetById(portal.ConfigurationId));
            Assert.Null(portal.Configurations.GetById(batch.Id));
            Assert.Empty(portal.Items.GetByConfigurationId(batch.Id));
            Assert.Empty(files.GetConfigurationFiles(portal.ConfigurationId));
        }

        /// <summary>
        /// X5 users page: the grid puts a user first (ItemPriorityChange), leaves out one kind of
        /// data of a user (MigrateItemPropertyChange, which answers the count still to migrate) and
        /// changes a user's type to a resource (MigrationTypeChange).
        /// </summary>
        [Fact]
        public void Users_page_changes_priority_data_kinds_and_type_of_the_items()
        {
            Localizer.Init(new AdminUsersTests.Texts());
            var portal = NewPortal();
            var items = portal.Items.GetByConfigurationId(portal.ConfigurationId).ToDictionary(i => i.ExportName);
            var page = WebFakes.Controller<UsersController>(portal.Users, portal.Web, portal.Cache, portal.Configurations);

            Assert.True(page.ItemPriorityChange(new PoweredBy.Web.Models.Users.UserPriorityChangeModel { Id = items["bob"].Id, IsPriority = true }).Status.Success);
            var changed = page.MigrateItemPropertyChange(new MigrationItemChangeModel { Ids = new List<int> { items["ann"].Id }, Migrate = false, Type = "Mail" });
            Assert.True(changed.Status.Success, changed.Status.Message);
            Assert.Equal(2, changed.Value);
            var typed = page.MigrationTypeChange(new ImportTypeChangeModel { Ids = new List<int> { items["bob"].Id }, ImportType = UserType.Resource });
            Assert.True(typed.Status.Success, typed.Status.Message);

            var stored = portal.Items.GetByConfigurationId(portal.ConfigurationId).ToDictionary(i => i.ExportName);
            Assert.Equal((false, false, UserType.User), (stored["ann"].Mail, stored["ann"].Priority, stored["ann"].ImportType));
            Assert.Equal((true, UserType.Resource), (stored["bob"].Priority, stored["bob"].ImportType));
        }

        /// <summary>
        /// X4 connection pages: the batches page shows the project's connection pair with its
        /// batch, keeps the user's column choice, and copies the batch with its items (the copy
        /// beside the original, its database made by the service); the connections page lists the
        /// batches of each connection; the project wizard keeps its unfinished data; a connection
        /// pair is removed from the project only while no batch uses it and another pair remains.
        /// </summary>
        [Fact]
        public void Connection_pages_show_copy_and_list_the_batches_of_the_project_connections()
        {
            Localizer.Init(new AdminUsersTests.Texts());
            var portal = NewPortal();
            var (source, destination) = Connect(_service.Database, portal.Context.CustomerId, portal.ProjectId, portal.Context.UserId, "fabrikam-x4.test");
            portal.Configurations.UpdateConnectionsIds(portal.ConfigurationId, source, destination);
            var clients = _service.Clients();
            var connections = new PlatformConnectionRepositoryPostgre(_service.Database, Portal.Retry());
            var pairs = new ProjectConnectionRepositoryPostgre(_service.Database, Portal.Retry());
            var batches = WebFakes.Controller<ConnectionBatchesController>(connections, portal.Config(clients), portal.Data(), pairs, portal.Cache,
                new ServiceCaller(portal.Cache), clients, portal.Users, portal.Web, portal.Projects);

            var overview = batches.GetProjectConnectionBatchesOverviewData();
            Assert.True(overview.Status.Success, overview.Status.Message);
            Assert.Equal(("fabrikam-x4.test", destination), (overview.Value.DestinationDomain, overview.Value.DestinationConnectionId));
            var pair = Assert.Single(overview.Value.ProjectConnectionSources);
            Assert.Equal(source, pair.SourceConnectionId);
            Assert.Equal(new[] { portal.ConfigurationId }, pair.Batches.Select(b => b.ConfigurationId));

            Assert.True(batches.UpdateBatchItemsUserColumnPreferences(new ConnectionBatchUserColumnPreferencesModel { ShowMailCol = true, ShowDriveCol = true }).Status.Success);
            var columns = batches.GetUserBatchColumnsPreferencesForConfiguration().Value;
            Assert.Equal((true, true, false), (columns.ShowMailCol, columns.ShowDriveCol, columns.ShowNotesCol));

            var copied = batches.CopyBatchConfiguration(new BatchConfigCopyModel { OriginalConfigurationId = portal.ConfigurationId, Name = "Second wave", CopyImportItems = true, Tags = "wave2" });
            Assert.True(copied.Status.Success, copied.Status.Message + "\n" + _service.Service.Log());
            var copy = portal.Configurations.GetById(copied.Value);
            Assert.Equal(("Second wave", source, destination, (Guid?)null), (copy.Name, copy.SourceConnectionId.Value, copy.DestinationConnectionId.Value, copy.ParentId));
            Assert.Equal(new[] { "ann", "bob" }, portal.Items.GetByConfigurationId(copy.Id).Select(i => i.ExportName).OrderBy(n => n));
            Assert.NotNull(ConfigurationUtils.DeserializeConfiguration(copy.Configuration, copy.Id));

            var management = WebFakes.Controller<ConnectionsManagementController>(portal.Web, clients, portal.Cache, new ServiceCaller(portal.Cache), portal.Configurations, connections);
            var listed = management.GetBatchConfigurationsForConnection(destination, PlatformConnectionType.Destination).GetAwaiter().GetResult();
            Assert.True(listed.Status.Success, listed.Status.Message);
            Assert.Equal(new[] { "Second wave", "tools-m6" }, listed.Value.Select(b => b.Name).OrderBy(n => n));

            var wizard = WebFakes.Controller<ConnectionsProjectController>(clients, portal.Cache, connections, portal.Projects, portal.Config(clients), portal.Data(), pairs);
            Assert.True(wizard.UpdateIncompleteProjectData(new IncompleteProjectData { ProjectId = portal.ProjectId, SourceConnectionId = source }).Status.Success);
            Assert.Contains($"\"SourceConnectionId\":{source}", portal.Projects.GetById(portal.ProjectId).Data);

            // A second pair without batches can be removed; the pair that batches use, and then the last pair, cannot.
            Connect(_service.Database, portal.Context.CustomerId, portal.ProjectId, portal.Context.UserId, "fabrikam-x4.test");
            var pairIds = pairs.GetProjectConnectionsByProjectId(portal.ProjectId).Select(p => p.Id).ToList();
            Assert.False(batches.RemoveProjectConnection(pairIds[0]).Status.Success);
            Assert.True(batches.RemoveProjectConnection(pairIds[1]).Status.Success);
            Assert.Equal(new[] { pairIds[0] }, pairs.GetProjectConnectionsByProjectId(portal.ProjectId).Select(p => p.Id));
            Assert.False(batches.RemoveProjectConnection(pairIds[0]).Status.Success);
        }

        /// <summary>
        /// X5 on the batches page: a users file uploaded for a configuration with no batch type is
        /// previewed whole and imported as its migration items.
        /// </summary>
        [Fact]
        public void Users_file_of_a_configuration_without_batch_type_is_previewed_and_imported()
        {
            var portal = Portal.Of(_service.Database, MigrationControlTests.ImapToS3(), new Dictionary<string, object>
            {
                ["Mapper"] = new AutoMapper.MapperConfiguration(c => c.AddProfile<PoweredBy.Web.App_Start.WebMappingProfile>()).CreateMapper(),
            });
            Assert.Null(portal.Configurations.GetById(portal.ConfigurationId).MigrationItemsBatchType);
            var clients = _service.Clients();
            var batches = WebFakes.Controller<ConnectionBatchesController>(new PlatformConnectionRepositoryPostgre(_service.Database, Portal.Retry()), portal.Config(clients), portal.Data(),
                new ProjectConnectionRepositoryPostgre(_service.Database, Portal.Retry()), portal.Cache, new ServiceCaller(portal.Cache), clients, portal.Users, portal.Web, portal.Projects);
            var file = Path.Combine(portal.ConfigurationId.ToString(), Guid.NewGuid().ToString(), "users.csv");
            var path = Path.Combine(new mireza.Migration.Core.StorageLocationManager.StorageLocationManager().GetTempFolder(false), file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "Migrate;ExportObjectType;ImportObjectType;ExportName;ImportName;MigrateMail\ntrue;Mailbox;Mailbox;cid@source.test;cid@target.test;true\n");
            var upload = new PreviewFilteredUsersFromFileModel { ConfigurationId = portal.ConfigurationId, FileName = file };

            var preview = batches.PreviewFilteredUsersFromFile(upload);
            Assert.True(preview.Status.Success, preview.Status.Message);
            Assert.Equal((1, "cid@source.test"), (preview.Value.TotalItems, Assert.Single(preview.Value.Items).ExportName));
            var imported = batches.ImportUsersFromFile(upload);
            Assert.True(imported.Status.Success, imported.Status.Message);
            Assert.Equal(new[] { "cid@source.test" }, portal.Items.GetByConfigurationId(portal.ConfigurationId).Select(i => i.ExportName));
        }

        /// <summary>
        /// X10: the domain scan of a source connection is prepared once (InitializeDomainScanLevel):
        /// the first call makes its configuration from the project's connections, the second finds it.
        /// </summary>
        [Fact]
        public void Domain_scan_configuration_of_a_source_connection_is_made_once()
        {
            var portal = NewPortal();
            var (source, destination) = Connect(_service.Database, portal.Context.CustomerId, portal.ProjectId, portal.Context.UserId, "fabrikam-x10.test");
            var connections = new PlatformConnectionRepositoryPostgre(_service.Database, Portal.Retry());
            var configurationFiles = new ConfigurationFileRepositoryPostgre(_service.Database, Portal.Retry());
            var storage = new PoweredBy.Common.StorageLocationManager.StorageLocationManager();
            var helper = new ConnectionConfigurationHelper(
                new PlatformConnectionFilesManager(storage, new PlatformConnectionFileRepositoryPostgre(_service.Database, Portal.Retry()), configurationFiles,
                    new ConfigurationFilesManager(storage, configurationFiles, portal.Web.ConfigurationProvider, portal.User), portal.User),
                connections, portal.Configurations, new PoweredBy.Common.EncryptionManager.ConnectionEncryption(), storage);
            var scans = new EnvironmentScanRepositoryPostgre(_service.Database, Portal.Retry());
            var page = WebFakes.Controller<EnvironmentScanController>(portal.Web, _service.Clients(), new ServiceCaller(portal.Cache), portal.Configurations, scans, portal.Items, portal.Users, connections, helper);
            var request = new DomainScanEnvironmentInitModel { ProjectId = portal.ProjectId, SourceConnectionId = source, DestinationConnectionId = destination };

            // The domain scan configurations: those that only the list including them holds.
            IEnumerable<ConfigurationEntry> Scans() => portal.Configurations.GetConfigurationsByProjectId(portal.ProjectId, true)
                .Where(c => portal.Configurations.GetConfigurationsByProjectId(portal.ProjectId, false).All(r => r.Id != c.Id));

            var first = page.InitializeDomainScanLevel(request);
            Assert.True(first.Status.Success, first.Status.Message);
            var scan = Assert.Single(Scans());
            Assert.Equal((source, destination), (scan.SourceConnectionId.Value, scan.DestinationConnectionId.Value));
            Assert.Equal(scan.Id, portal.Configurations.GetDomainScanConfigurationId(portal.ProjectId, source));

            Assert.True(page.InitializeDomainScanLevel(request).Status.Success);
            Assert.Equal(scan.Id, Assert.Single(Scans()).Id);
        }

        /// <summary>
        /// X15 automation API: a script lists the migrations page by page and deletes one
        /// (MigrationApiController), then deletes the project with its other configurations
        /// (ProjectApiController); the running migrations come from the service.
        /// </summary>
        [Fact]
        public async Task Script_lists_and_deletes_migrations_and_their_project()
        {
            var portal = NewPortal();
            var second = Portal.Of(_service.Database, MigrationControlTests.ImapToS3());
            var container = WebFakes.Container(_service.Database);
            var api = Autofac.ResolutionExtensions.Resolve<IApiDependencies>(container);
            var context = new HttpControllerContext
            {
                RequestContext = new HttpRequestContext { Principal = new PrincipalData(new UserIdentity(portal.Context.CustomerId, portal.Context.UserId, "automation")) }
            };
            var migrations = new MigrationApiController(api) { ControllerContext = context };

            var first = migrations.ListMigrations(1, 1);
            Assert.Single(first.Items);
            Assert.True(first.TotalResults >= 2);
            Assert.Contains(migrations.ListMigrations(1, 1000).Items, m => m.Id == second.ConfigurationId);

            await migrations.DeleteMigration(second.ConfigurationId);
            Assert.Null(portal.Configurations.GetById(second.ConfigurationId));
            Assert.DoesNotContain(migrations.ListMigrations(1, 1000).Items, m => m.Id == second.ConfigurationId);

            await new ProjectApiController(api) { ControllerContext = context }.DeleteProject(portal.ProjectId);
            Assert.Null(portal.Projects.GetById(portal.ProjectId));
            Assert.Null(portal.Configurations.GetById(portal.ConfigurationId));
        }

        /// <summary>
        /// X3 projects page: a user on the second page of the project's configurations types a
        /// search that leaves fewer rows than the page's start; the page answers the first page.
        /// </summary>
        [Fact]
        public void Search_on_a_later_page_of_the_configurations_lists_the_first_page()
        {
            var portal = NewPortal();
            var clients = _service.Clients();
            var projects = WebFakes.Controller<ProjectsController>(portal.Config(clients), portal.Data(), portal.Users, clients, portal.Web, portal.Cache, _service.Database);

            var list = projects.GetProjectConfigurations(new ProjectConfigurationsDataTableParameters { ProjectId = portal.ProjectId, ProjectType = ProjectConfigurationType.All, DisplayStart = 10, DisplayLength = 10, Search = "TOOLS" });

            Assert.True(list.Status.Success, list.Status.Message);
            Assert.Equal((portal.ConfigurationId, 1), (Assert.Single(list.Value.Items).Id, list.Value.TotalRecords));
        }
    }
}
