using AutoMapper;
using ActionType = CloudConfig.Common.Models.ActionType;
using ClientLog = CloudConfig.Common.Models.CloudConfigLogsModel;
using mireza.Common;
using MelveVia.Grpc.Common.Models;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Web.App_Start;
using PoweredBy.Web.Controllers;
using PoweredBy.Web.Models.Admin;
using PoweredBy.Web.Models.Common;
using Tests.Data;

namespace Tests.Web
{
    /// <summary>
    /// X12 Cloud Config administration and logs: the admin switches Cloud Config on for a project
    /// and marks a user's mail profile to be switched (CloudConfigAdministrationController), stored
    /// in PostgreSQL; the user's Cloud Config client then reads that through the web API's
    /// GetSettings and reports its status through SetCloudConfigLog (CloudConfigController), and
    /// the logs page lists the report (CloudConfigLogsController). A user the admin never listed
    /// gets no switch, and its report is refused.
    /// </summary>
    public class CloudConfigAdminTests
    {
        [Fact]
        public void Admin_marks_a_user_whose_client_reads_the_switch_and_its_report_shows_in_the_logs()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));
            var context = new UserContext { CustomerId = Guid.NewGuid(), UserId = Guid.NewGuid() };
            var project = new ProjectEntry { Id = Guid.NewGuid(), CustomerId = context.CustomerId, Domain = "contoso-x12.test", CreatedBy = context.UserId, CreatedOn = DateTime.UtcNow };
            var projects = new ProjectRepositoryPostgre(database, retry);
            projects.Insert(project);
            var data = Fake<IDataAccessDependencies>.Create(new Dictionary<string, object>
            {
                ["ProjectRepository"] = projects,
                ["CloudConfigSettingsRepository"] = new CloudConfigSettingsRepositoryPostgre(database, retry),
                ["CloudConfigAdministrationRepository"] = new CloudConfigAdministrationRepositoryPostgre(database, retry),
                ["CloudConfigLogsRepository"] = new CloudConfigLogsRepositoryPostgre(database, retry),
            });
            var web = WebFakes.Web(database, context, new Dictionary<string, object>
            {
                ["Mapper"] = new MapperConfiguration(c => c.AddProfile<WebMappingProfile>()).CreateMapper()
            });

            var admin = WebFakes.Controller<CloudConfigAdministrationController>(web, data);
            Assert.True(admin.CloudConfigChangeSettings(new CloudConfigSettingsEntry { ProjectId = project.Id, EnabledCloudConfig = true }).Status.Success);
            Assert.True(admin.MigratePropertyChange(new CloudConfigAdministrationItemMigrationChangeModel { ProjectId = project.Id, ImportName = "old.user@contoso-x12.test", Migrate = true }).Status.Success);
            var users = admin.GetUsers(new CloudConfigAdministrationDataTableParameters { ProjectId = project.Id, DisplayLength = 10 }).Value;
            var listed = Assert.Single(users.Items);
            Assert.Equal((1, "old.user@contoso-x12.test", true), (users.TotalRecords, listed.ImportName, listed.Migrate));

            // The tests' configuration file is the Cloud Config client's, whose "applicationConfiguration" section the
            // portal's ApplicationConfiguration reads too (loading the client's settings): let the client's tests point
            // those settings at their API stand-in first, whatever the order the tests run in.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Tests.CloudConfig.CloudConfigTests).TypeHandle);
            // The client asks with the user's logon name: the switch and the project's setting come back.
            var client = new CloudConfigController(web, data);
            var settings = client.GetSettings(project.Id, "old.user@contoso-x12.test");
            Assert.True(settings.Status.Success, settings.Status.Message);
            Assert.Equal((project.Id, true, true), (settings.Value.ProjectId, settings.Value.Migrate, settings.Value.EnabledCloudConfig));
            Assert.False(client.GetSettings(project.Id, "nobody@contoso-x12.test").Value.Migrate);

            // The client's address is read from the request (System.Web, which the tests do not reference).
            var httpContext = Type.GetType("System.Web.HttpContext, System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
            var request = Activator.CreateInstance(httpContext.Assembly.GetType("System.Web.HttpRequest"), "", "http://127.0.0.1/api/CloudConfig/SetCloudConfigLog", "");
            var response = Activator.CreateInstance(httpContext.Assembly.GetType("System.Web.HttpResponse"), TextWriter.Null);
            httpContext.GetProperty("Current").SetValue(null, Activator.CreateInstance(httpContext, request, response));
            try
            {
                var report = new ClientLog { ProjectId = project.Id, UserId = "old.user@contoso-x12.test", Action = ActionType.MigrationCompleted, Description = "Profile switched", ClientVersion = "2.1" };
                Assert.True(client.SetCloudConfigLog(report).Value);
                report.UserId = "nobody@contoso-x12.test";
                Assert.False(client.SetCloudConfigLog(report).Status.Success);
            }
            finally
            {
                httpContext.GetProperty("Current").SetValue(null, null);
            }

            var logs = new CloudConfigLogsController(web, data).GetItems(new CloudConfigLogsDataTableParameters { ProjectId = project.Id, DisplayLength = 10, FilterAction = -1 });
            Assert.True(logs.Status.Success, logs.Status.Message);
            var line = Assert.Single(logs.Value.Items);
            Assert.Equal(("MigrationCompleted", "old.user@contoso-x12.test", "Profile switched", "2.1", false),
                (line.Action, line.ImportName, line.Description, line.ClientVersion, line.CloudConfigItemType));
        }
    }
}
