using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.PostgreRepositories;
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
    /// it back (Get), and the connections page deletes it (ConnectionsManagementController).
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
            Assert.True(management.DeleteConnections(destination.Value).Status.Success);
            Assert.Null(connections.GetById(destination.Value));
            Assert.NotNull(connections.GetById(source.Value));
        }
    }
}
