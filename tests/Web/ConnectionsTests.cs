using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Interfaces;
using MelveVia.Grpc.Common.Models;
using PoweredBy.Web.Controllers;
using PoweredBy.Web.Helpers;
using Tests.Data;

namespace Tests.Web
{
    /// <summary>
    /// X4 connections: a customer saves an Exchange connection as a source and another as a
    /// destination (ConnectionsExchangeController.Post), stored encrypted in the platform database
    /// (PostgreSQL) with the platform that the Exchange version gives on each side; the page reads
    /// it back (Get), and the connections page shows it (GetConnectionModel, through the portal's
    /// mapper) and deletes it (ConnectionsManagementController).
    /// </summary>
    public class ConnectionsTests
    {
        [Fact]
        public void Customer_saves_exchange_connections_in_postgresql_and_deletes_one()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));
            var connections = new PlatformConnectionRepositoryPostgre(database, retry);
            var context = new UserContext { CustomerId = Guid.NewGuid(), UserId = Guid.NewGuid() };
            var web = WebFakes.Web(database, context, new Dictionary<string, object>
            {
                ["ConnectionEncryption"] = new ConnectionEncryption(),
                ["PlatformConnectionRepository"] = connections,
                ["Mapper"] = Autofac.ResolutionExtensions.Resolve<AutoMapper.IMapper>(WebFakes.Container(database)),
            });
            var exchange = new ConnectionsExchangeController(web);

            var source = exchange.Post(new ConnectionDetailsExchangeModel
            {
                Name = "On-premises Exchange", DomainName = "contoso-x4.test", ConnectionType = PlatformConnectionType.Source,
                SelectedExchangeVersion = ExchangeVersion.MicrosoftExchange2016
            });
            var destination = exchange.Post(new ConnectionDetailsExchangeModel
            {
                Name = "New Exchange", DomainName = "fabrikam-x4.test", ConnectionType = PlatformConnectionType.Destination,
                SelectedExchangeVersion = ExchangeVersion.MicrosoftExchange2013
            });
            Assert.True(source.Status.Success);
            Assert.True(destination.Status.Success);

            // Each side stores the platform of its own enumeration, and the base domain follows the domain.
            var stored = connections.GetById(source.Value);
            Assert.Equal((context.CustomerId, (int)MigrationPlatformExport.Exchange2016, "contoso-x4.test"), (stored.CustomerId, stored.Platform, stored.Domain));
            Assert.DoesNotContain("contoso-x4.test", stored.Settings);
            Assert.Equal((int)MigrationPlatformImport.Exchange2013, connections.GetById(destination.Value).Platform);
            var read = exchange.Get(source.Value, PlatformConnectionType.Source).Value;
            Assert.Equal(("On-premises Exchange", "contoso-x4.test", ExchangeVersion.MicrosoftExchange2016), (read.Name, read.DomainName, read.SelectedExchangeVersion));

            var management = WebFakes.Controller<ConnectionsManagementController>(web, connections);
            var shown = management.GetConnectionModel(source.Value);
            Assert.True(shown.Status.Success);
            Assert.Equal((source.Value, "On-premises Exchange", "contoso-x4.test", (int)MigrationPlatformExport.Exchange2016, PlatformConnectionType.Source),
                (shown.Value.Id, shown.Value.Name, shown.Value.Domain, shown.Value.PlatformID, shown.Value.ConnectionType));
            Assert.True(management.DeleteConnections(destination.Value).Status.Success);
            Assert.Null(connections.GetById(destination.Value));
            Assert.NotNull(connections.GetById(source.Value));
        }

        /// <summary>
        /// X4 platform settings: the settings pages of a project (StandardConfigController, with the
        /// portal's mapper) store what the customer saves in the project's configuration
        /// (PostgreSQL) and show it again. Amazon S3 keeps its fields by name; GroupWise stores the
        /// platform of the chosen version and does not show the version again; PST leaves the
        /// special folder names as stored (their map is a hidden string's); Scalix shows its stored
        /// server as one address. The pages are read through their summary (GetSummaryModel): Get
        /// hands the provider a null configuration, which it refuses.
        /// </summary>
        [Fact]
        public void Platform_settings_pages_store_and_show_the_settings()
        {
            var configuration = new Configuration { ScalixServerAddress = "scalix-x4.test", ScalixServerPort = 8443, ScalixConnectionProtocol = ConnectionProtocol.TLS, PstSpecialFolderNames = new List<string> { "Inbox" } };
            var database = StatsProcessorTests.NewMainDatabase();
            var portal = Portal.Of(database, configuration, new Dictionary<string, object>
            {
                ["Mapper"] = Autofac.ResolutionExtensions.Resolve<AutoMapper.IMapper>(WebFakes.Container(database)),
            });

            var s3 = new AmazonStorageExportController(portal.Web);
            Assert.True(s3.Post(new AmazonStorageExportModel { DomainName = "s3-x4.test", BucketName = "x4-bucket", BucketRegion = "eu-west-1", AdvancedSettings = new AmazonStorageExportAdvancedModel { PageSize = 250 } }).Status.Success);
            var s3Read = s3.Get().Value;
            Assert.Equal(("s3-x4.test", "x4-bucket", "eu-west-1", 250), (s3Read.DomainName, s3Read.BucketName, s3Read.BucketRegion, s3Read.AdvancedSettings.PageSize));

            var groupWise = new GroupWiseSettingsController(portal.Web);
            Assert.True(groupWise.Post(new GroupWiseSettingsModel { GroupWiseVersion = PoweredBy.Domain.Common.GroupWiseVersion.GroupWise2014, ServerAddress = "gw-x4.test", UserName = "admin", AdvancedSettings = new GroupWiseSettingsAdvancedModel { GroupWiseServerPort = 7191 } }).Status.Success);
            Assert.Equal((MigrationPlatformExport.GroupWise2014, 7191), (Stored(portal).MigrationPlatform, Stored(portal).GroupWiseServerPort));
            var groupWiseRead = groupWise.GetSummaryModel();
            Assert.Equal(("gw-x4.test", "admin", PoweredBy.Domain.Common.GroupWiseVersion.GroupWise656), (groupWiseRead.ServerAddress, groupWiseRead.UserName, groupWiseRead.GroupWiseVersion));

            var pst = new PstArchiveExportController(portal.Web);
            Assert.True(pst.Post(new PstExportSettingsModel { PstArchiveLabel = "Archive x4", PstSpecialFolderNames = new List<NameValueStringPair> { new NameValueStringPair { Name = "Inbox", Value = "Posteingang" } }, AdvancedSettings = new PstExportAdvancedSettingsModel() }).Status.Success);
            Assert.Equal(("Archive x4", "Inbox"), (Stored(portal).PstArchiveLabel, Assert.Single(Stored(portal).PstSpecialFolderNames)));
            var pstRead = pst.GetSummaryModel();
            Assert.Equal("Archive x4", pstRead.PstArchiveLabel);
            Assert.Null(pstRead.PstSpecialFolderNames);

            Assert.Equal("https://scalix-x4.test:8443", new ScalixExportController(portal.Web).GetSummaryModel().ServerAddress);
        }

        /// <summary>
        /// X4 Lotus Notes and Azure AD Office connections: the customer saves a new connection
        /// (ConnectionsLotusNotesController.Post, ConnectionsOfficeAzureAdController.Post with an uploaded
        /// certificate, the portal's files manager and notifications on PostgreSQL); each save is one save,
        /// whose "saved" notice the notification list shows once, and the certificate is stored with the
        /// new connection.
        /// </summary>
        [Fact]
        public void Lotus_notes_and_azure_ad_connections_are_saved_once_with_their_certificate()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));
            var connections = new PlatformConnectionRepositoryPostgre(database, retry);
            var files = new PlatformConnectionFileRepositoryPostgre(database, retry);
            var context = new UserContext { CustomerId = Guid.NewGuid(), UserId = Guid.NewGuid() };
            var entries = new Dictionary<string, object> { ["ConnectionEncryption"] = new ConnectionEncryption(), ["PlatformConnectionRepository"] = connections };
            var web = WebFakes.Web(database, context, entries);
            var storage = new PoweredBy.Common.StorageLocationManager.StorageLocationManager();
            var configurationFiles = new ConfigurationFileRepositoryPostgre(database, retry);
            entries["PlatformConnectionFilesManager"] = new PoweredBy.Domain.ConfigurationManagment.PlatformConnectionFilesManager(storage, files, configurationFiles,
                new PoweredBy.Domain.ConfigurationManagment.ConfigurationFilesManager(storage, configurationFiles, web.ConfigurationProvider, web.UserInfoProvider), web.UserInfoProvider);
            entries["NotificationManager"] = WebFakes.Notifications(database);

            var notes = new ConnectionsLotusNotesController(web).Post(new ConnectionDetailsLotusNotesModel { Name = "Domino", ServerAddress = "domino-x4.test", LotusWindowsUserName = "admin@domino-x4.test" });
            Assert.True(notes.Status.Success, notes.Status.Message);
            Assert.Single(new NotificationController(web, Fake<IDataAccessDependencies>.Create()).GetNotifications().Value.Notifications);

            var certificate = Path.Combine(Path.GetTempPath(), "x4-" + Guid.NewGuid().ToString("N") + ".pfx");
            File.WriteAllBytes(certificate, new byte[] { 0x30, 0x82, 0x01 });
            var office = new ConnectionsOfficeAzureAdController(web).Post(new ConnectionDetailsOfficeModel
                { Name = "Tenant", DomainName = "tenant-x4.test", ConnectionType = PlatformConnectionType.Export, MicrosoftGraphPfxCertificatePath = certificate });
            Assert.True(office.Status.Success, office.Status.Message);
            var stored = files.GetConnectionFileByConnectionId(office.Value, null);
            Assert.Equal(("MicrosoftGraphPfxCertificatePathExport", Path.GetFileName(certificate)), (stored?.SettingPropertyName, stored?.Name));
            File.Delete(certificate);
        }

        /// <summary>
        /// The action as Web API describes it to the filters: the attributes of the given method. Web API's own
        /// ReflectedHttpActionDescriptor builds every attribute of the method, and AuthorizeActionAttribute's type
        /// initializer reads hidden strings that do not resolve here.
        /// </summary>
        private sealed class MethodAction : System.Web.Http.Controllers.HttpActionDescriptor
        {
            private readonly System.Reflection.MethodInfo _method;
            public MethodAction(System.Reflection.MethodInfo method) { _method = method; }
            public override string ActionName => _method.Name;
            public override Type ReturnType => _method.ReturnType;
            public override System.Collections.ObjectModel.Collection<T> GetCustomAttributes<T>(bool inherit) => new System.Collections.ObjectModel.Collection<T>(_method.GetCustomAttributes(typeof(T), inherit).Cast<T>().ToList());
            public override System.Collections.ObjectModel.Collection<System.Web.Http.Controllers.HttpParameterDescriptor> GetParameters() => new System.Collections.ObjectModel.Collection<System.Web.Http.Controllers.HttpParameterDescriptor>();
            public override Task<object> ExecuteAsync(System.Web.Http.Controllers.HttpControllerContext context, IDictionary<string, object> arguments, System.Threading.CancellationToken token) => throw new NotSupportedException();
        }

        /// <summary>
        /// X4 Lotus Notes export settings page: like the other settings pages it answers signed-in users only; the
        /// page's [Authorize] filter, as Web API runs it before the action, refuses a request without a signed-in user
        /// to read (Get) or save (Post) the settings.
        /// </summary>
        [Fact]
        public void Lotus_notes_export_settings_are_not_read_or_saved_without_sign_in()
        {
            var page = new System.Web.Http.Controllers.HttpControllerDescriptor(new System.Web.Http.HttpConfiguration(), "LotusNotesExport", typeof(LotusNotesExportController));
            var authorize = page.GetFilters().OfType<System.Web.Http.AuthorizeAttribute>().First();
            foreach (var action in new[] { nameof(LotusNotesExportController.Get), nameof(LotusNotesExportController.Post) })
            {
                var request = new System.Net.Http.HttpRequestMessage();
                request.Properties[System.Web.Http.Hosting.HttpPropertyKeys.HttpConfigurationKey] = page.Configuration;
                var context = new System.Web.Http.Controllers.HttpActionContext(new System.Web.Http.Controllers.HttpControllerContext { ControllerDescriptor = page, Request = request },
                    new MethodAction(typeof(LotusNotesExportController).GetMethod(action)));
                authorize.OnAuthorization(context);
                Assert.Equal(System.Net.HttpStatusCode.Unauthorized, context.Response?.StatusCode);
            }
        }

        /// <summary>The configuration as stored in the platform database (read past the portal's cache).</summary>
        private static Configuration Stored(Portal portal) => portal.Web.ConfigurationProvider.GetConfiguration(portal.ConfigurationId, true);
    }
}
