using MelveVia.Grpc.Common.Models;
using PoweredBy.Web.Common;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;
using Newtonsoft.Json;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.Domain;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Models.EmailNotifications;
using PoweredBy.Web.Controllers;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.EmailNotifications;
using Tests.Data;
using TemplateType = PoweredBy.Common.Models.EmailNotificationType;

namespace Tests.Web
{
    /// <summary>
    /// X13 e-mail templates: a new project has one template of each kind (stored in PostgreSQL);
    /// the templates page lists them (EmailTemplatesController.GetEmailTemplates), saving one
    /// (SaveEmailTemplate) stores recipients, subject, body and schedule and has the migration
    /// service reload it (gRPC IEmailNotificationsService.ReloadEmailTemplate), and ChangeEnable
    /// switches it on.
    /// </summary>
    public class NotificationsTests
    {
        [Fact]
        public async Task Customer_edits_and_enables_the_scheduled_summary_template_of_a_project()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));
            var projects = new ProjectRepositoryPostgre(database, retry);
            var templates = new EmailNotificationsRepositoryPostgre(database, retry);
            var context = new UserContext { CustomerId = Guid.NewGuid(), UserId = Guid.NewGuid() };
            var project = new ProjectEntry { Id = Guid.NewGuid(), CustomerId = context.CustomerId, CreatedOn = DateTime.UtcNow, CreatedBy = context.UserId, Domain = "contoso-x13.test" };
            projects.Insert(project);

            var reloaded = new List<int>();
            var service = Fake<IEmailNotificationsService>.Create(new Dictionary<string, object>
            {
                ["ReloadEmailTemplate"] = (Func<object[], object>)(args => { lock (reloaded) reloaded.Add((int)args[0]); return Task.CompletedTask; })
            });
            var grpc = Fake<IGrpcClientsFactory>.Create(new Dictionary<string, object> { ["BuildEmailNotificationsClientService"] = service });
            var web = WebFakes.Web(database, context, new Dictionary<string, object>());
            var data = Fake<IDataAccessDependencies>.Create(new Dictionary<string, object>
            {
                ["ProjectRepository"] = projects,
                ["ConfigurationRepository"] = new ConfigurationRepositoryPostgre(database, retry),
                ["EmailNotificationsRepository"] = templates,
            });
            var controller = WebFakes.Controller<EmailTemplatesController>(web, new EmailNotificationsManager(templates), data, grpc,
                Fake<IConfigControllerDependencies>.Create(new Dictionary<string, object> { ["CommonDependencies"] = web }));

            var page = controller.GetEmailTemplates(project.Id, TemplateType.ScheduledMigration);
            Assert.True(page.Status.Success, page.Status.Message);
            Assert.Equal(new[] { TemplateType.ScheduledMigration, TemplateType.UserCompleted, TemplateType.UserSummary, TemplateType.UserFailed },
                page.Value.EmailNotifications.Select(t => t.Type).ToArray());
            var scheduled = page.Value.CurrentEmailNotification;
            Assert.False(scheduled.Enable);
            Assert.Contains(scheduled.Parameters, p => p.Name == nameof(EmailNotificationParameterType.ProjectSummary));

            scheduled.Address = "ops@contoso-x13.test; lead@contoso-x13.test";
            scheduled.Subject = "Weekly summary of %%ProjectName%%";
            scheduled.Body = "<p>%%ProjectSummary%%</p>";
            scheduled.Data = JsonConvert.SerializeObject(new ScheduledEmailNotificationData
            {
                Schedules = { new ScheduledEmailNotificationData.Schedule { Day = DayOfWeek.Monday, Hour = new KeyValuePair<int, string>(8, "8 AM"), Enable = true } }
            });
            var saved = await controller.SaveEmailTemplate(scheduled);
            Assert.True(saved.Status.Success, saved.Status.Message);
            Assert.Equal(new[] { scheduled.Id }, reloaded);

            var stored = (ScheduledEmailNotificationModel)(EmailNotificationModel)templates.Get(scheduled.Id);
            Assert.Equal((scheduled.Address, scheduled.Subject, scheduled.Body), (stored.Address, stored.Subject, stored.Body));
            Assert.Equal((DayOfWeek.Monday, 8), (stored.Data.Schedules.Single().Day, stored.Data.Schedules.Single().Hour.Key));

            var enabled = await controller.ChangeEnable(new EmailTemplatesChangeEnableModel { ProjectId = project.Id, EmailTemplateId = scheduled.Id });
            Assert.True(enabled.Status.Success);
            Assert.True(templates.Get(scheduled.Id).Enable);
            Assert.Equal(2, reloaded.Count);
        }

        /// <summary>
        /// X13 notifications: a notification for a user, published as the services publish theirs
        /// (NotificationManager.CreateBuilder(...).Create(...).Publish(), stored in PostgreSQL), is
        /// in the user's list on the portal (NotificationController.GetNotifications) until the
        /// user marks it viewed (SetAsViewed); another user's list does not show it.
        /// </summary>
        [Fact]
        public void User_sees_a_published_notification_until_it_is_marked_viewed()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var manager = WebFakes.Notifications(database);
            var context = new UserContext { CustomerId = Guid.NewGuid(), UserId = Guid.NewGuid() };
            var project = Guid.NewGuid();
            manager.CreateBuilder(context.CustomerId, context.UserId, null, project)
                .Create(PoweredBy.Domain.Localization.NotificationMessage.Create("MigrationHistoryExportTitle"), PoweredBy.Domain.Localization.NotificationMessage.Create("MigrationHistoryExportMessageSucceeded"),
                    PoweredBy.Common.Notification.MetaType.Standard, MelveVia.Grpc.Common.Models.Enums.NotificationLevel.User)
                .Publish();

            NotificationController PortalOf(UserContext user)
            {
                var entries = new Dictionary<string, object>();
                var web = WebFakes.Web(database, user, entries);
                entries["NotificationManager"] = manager;  // the portal's own manager on the platform database
                return new NotificationController(web, Fake<IDataAccessDependencies>.Create());
            }

            var list = PortalOf(context).GetNotifications(projectId: project);
            Assert.True(list.Status.Success, list.Status.Message);
            var shown = Assert.Single(list.Value.Notifications);
            Assert.Equal(("MigrationHistoryExportTitle", "MigrationHistoryExportMessageSucceeded"), (shown.Title, shown.Message));
            Assert.Empty(PortalOf(new UserContext { CustomerId = context.CustomerId, UserId = Guid.NewGuid() }).GetNotifications().Value.Notifications);

            Assert.True(PortalOf(context).SetAsViewed(new List<long> { shown.Id }).Status.Success);
            Assert.Empty(PortalOf(context).GetNotifications(projectId: project).Value.Notifications);
        }
    }
}
