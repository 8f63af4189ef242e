using MelveVia.Grpc.Common.Models.Enums;
using Newtonsoft.Json;
using PoweredBy.Domain.Models.Scheduling;
using PoweredBy.Localization;
using PoweredBy.Web.Controllers;
using PoweredBy.Web.Enums;
using PoweredBy.Web.Models.Progress;
using PoweredBy.Web.Models.Projects;

namespace Tests.Web
{
    /// <summary>
    /// X8 scheduling: the projects page schedules a configuration's migration (the primary is
    /// asked over gRPC for the migration's state, the schedule is stored in the platform database
    /// and the primary reloads it); a scheduled configuration cannot be started by hand, and
    /// cancelling removes the schedule.
    /// </summary>
    [Collection("Portal and service")]
    public class SchedulingTests
    {
        private readonly PortalService _service;

        public SchedulingTests(PortalService service) { _service = service; }

        [Fact]
        public void Scheduled_migration_is_stored_locks_the_manual_start_and_is_cancelled()
        {
            Localizer.Init(new AdminUsersTests.Texts());
            var portal = Portal.Of(_service.Database, MigrationControlTests.ImapToS3());
            var clients = _service.Clients();
            var config = portal.Config(clients);
            var projects = WebFakes.Controller<ProjectsController>(config, portal.Data(), portal.Users, clients, portal.Cache, portal.Web, _service.Database);
            var progress = WebFakes.Controller<ProgressController>(portal.Users, config, portal.Data(), portal.Cache, clients);
            var on = DateTime.UtcNow.AddDays(1);

            var tooSoon = projects.ScheduleMigration(new ScheduleMigrationParameters { ConfigurationId = portal.ConfigurationId, ScheduleType = ScheduleType.ByDateTime, ScheduleOn = DateTime.UtcNow.AddMinutes(1), RepeatType = ScheduleRepeatType.None });
            Assert.False(tooSoon.Status.Success);
            var scheduled = projects.ScheduleMigration(new ScheduleMigrationParameters { ConfigurationId = portal.ConfigurationId, ScheduleType = ScheduleType.ByDateTime, ScheduleOn = on, RepeatType = ScheduleRepeatType.None });

            Assert.True(scheduled.Status.Success, scheduled.Status.Message + "\n" + _service.Service.Log());
            var entry = portal.Schedules.Get(portal.ConfigurationId);
            Assert.Equal(ScheduleType.ByDateTime, entry.ScheduleType);
            Assert.Equal(on, JsonConvert.DeserializeObject<ScheduleByDateTimeModel>(entry.Data).ScheduleOn, TimeSpan.FromSeconds(1));

            // The primary reloads the configuration's schedule (PrimaryMigrationService.StopLoadBalancer).
            Assert.True(Logged($"StopLoadBalancer called for customer {portal.Context.CustomerId}, project {portal.ProjectId}, configurationId: {portal.ConfigurationId}"), _service.Service.Log());

            var start = progress.StartMigration(new StartMigrationParameters { ConfigurationId = portal.ConfigurationId, Mode = StartMode.StartMigration });
            Assert.Equal("Scheduler_Configuration_Locked", start.Status.Message);

            Assert.True(projects.CancelScheduleMigration(portal.ConfigurationId).Status.Success);
            Assert.Null(portal.Schedules.Get(portal.ConfigurationId));
            Assert.True(Logged($"StartLoadBalancer called for customer {portal.Context.CustomerId}, project {portal.ProjectId}"), _service.Service.Log());
        }

        /// <summary>Whether the service writes the line within a few seconds (the portal sends its schedule commands without waiting).</summary>
        private bool Logged(string line)
        {
            for (var i = 0; i < 50 && !_service.Service.Log().Contains(line); i++) System.Threading.Thread.Sleep(100);
            return _service.Service.Log().Contains(line);
        }
    }
}
