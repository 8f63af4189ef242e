using MelveVia.Grpc.Common.Models;
using System.Net;
using Identity = Independentsoft.Exchange.Identity;
using StandardFolder = Independentsoft.Exchange.StandardFolder;
using StandardFolderId = Independentsoft.Exchange.StandardFolderId;
using MelveVia.Grpc.Clients;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Models.EmailNotifications;
using PoweredBy.Web.Controllers;
using Tests.Data;
using Tests.Web;

namespace Tests.Service
{
    /// <summary>
    /// M11 e-mail notifications: the portal's "send the schedule summary now" (gRPC
    /// IEmailNotificationsService.ProjectScheduleSummarySendEmail) reaches the primary's
    /// EmailNotificationsMonitor, which fills the project's scheduled summary template
    /// (EmailBuilder) and sends it through the project's destination connection (EmailSender:
    /// Exchange, ExchangeEmailSendService as the connection's administrator). Exchange is the EWS
    /// stand-in under STANDIN_DATA_FOLDER: the message arrives in the recipient's inbox there.
    /// </summary>
    public class NotificationTests
    {
        private const string Ews = "https://ews.contoso-m11.test/EWS/Exchange.asmx";

        [Fact]
        public async Task ScheduleSummaryIsSentToTheTemplatesRecipientThroughTheDestinationConnection()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));
            var standIn = Path.Combine(Path.GetTempPath(), "m11-" + Guid.NewGuid().ToString("N"));
            var context = new UserContext { CustomerId = Guid.NewGuid(), UserId = Guid.NewGuid() };
            var domain = "m11-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".test";
            var project = new ProjectEntry { Id = Guid.NewGuid(), CustomerId = context.CustomerId, CreatedOn = DateTime.UtcNow, CreatedBy = context.UserId, Domain = domain };
            new ProjectRepositoryPostgre(database, retry).Insert(project);

            // The destination connection as the portal's Exchange connection page stores it, paired with the project.
            var connections = new PlatformConnectionRepositoryPostgre(database, retry);
            var web = WebFakes.Web(database, context, new Dictionary<string, object>
            {
                ["ConnectionEncryption"] = new ConnectionEncryption(),
                ["PlatformConnectionRepository"] = connections,
            });
            var destination = new ConnectionsExchangeController(web).Post(new ConnectionDetailsExchangeModel
            {
                Name = "Exchange M11", DomainName = domain, ConnectionType = PlatformConnectionType.Destination,
                SelectedExchangeVersion = ExchangeVersion.MicrosoftExchange2013, AdminName = "admin@" + domain, TestUserName = "admin@" + domain,
                AdminPassword = "m11-secret", DirectEwsUrl = Ews, CredentialMethod = ExchangeCredentialMethod.AdminImport,
                AuthenticationMethod = ExchangeWSAuthenticationMethod.Basic,
            });
            Assert.True(destination.Status.Success, destination.Status.Message);
            new ProjectConnectionRepositoryPostgre(database, retry).Insert(new ProjectConnectionEntry { ProjectId = project.Id, DestinationConnectionId = destination.Value, CreatedBy = context.UserId });

            // The project's scheduled summary template (made with the project), filled in as the portal saves it.
            var templates = new EmailNotificationsManager(new EmailNotificationsRepositoryPostgre(database, retry));
            var template = templates.Get(project.Id).OfType<ScheduledEmailNotificationModel>().Single();
            template.Address = "ops@" + domain;
            template.Subject = "Summary of %%ProjectName%%";
            template.Body = "<p>Project %%ProjectName%% on %%MachineName%%</p><p>%%InProgressMigrationSummary%%</p>";
            templates.Update(template);

            using (var service = await MigrationServiceTests.RunningService.Start(database, new Dictionary<string, string> { ["STANDIN_DATA_FOLDER"] = standIn }))
            {
                await new GrpcClientsFactory(new MasterRegistryRepositoryPostgre(database, retry)).BuildEmailNotificationsClientService()
                    .ProjectScheduleSummarySendEmail(project.Id);

                var previous = Environment.GetEnvironmentVariable("STANDIN_DATA_FOLDER");
                Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", standIn);
                try
                {
                    var inbox = new Independentsoft.Exchange.Service(Ews, new NetworkCredential("ops@" + domain, "any")) { ExchangeImpersonation = new Identity("ops@" + domain) };
                    var found = inbox.FindItem(new StandardFolderId(StandardFolder.Inbox)).Items;
                    for (var i = 0; i < 20 && found.Count == 0; i++)
                    {
                        await Task.Delay(500);
                        found = inbox.FindItem(new StandardFolderId(StandardFolder.Inbox)).Items;
                    }
                    Assert.True(found.Count == 1, service.Log());
                    var message = MimeKit.MimeMessage.Load(new MemoryStream(inbox.GetItem(found[0].ItemId).MimeContent.Bytes));
                    Assert.Equal("ops@" + domain, message.To.Mailboxes.Single().Address);
                    Assert.Equal("Summary of " + domain, message.Subject);
                    Assert.Contains($"Project {domain} on {Environment.MachineName}", message.HtmlBody);
                    Assert.Contains("There are no running migrations in this project.", message.HtmlBody);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", previous);
                }
            }
        }
    }
}
