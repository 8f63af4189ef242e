using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;
using mireza.Migration.Core;
using MelveVia.Grpc.Common.Models;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Domain.Platforms;
using PoweredBy.Web.Common;
using PoweredBy.Web.Controllers;
using PoweredBy.Web.Models.Projects;
using Tests.Data;

namespace Tests.Web
{
    /// <summary>
    /// X14 licence: the portal's licence page asks the licence server (ServerLicenseVerifier,
    /// through LicenseManager) about a key. A key the server does not confirm (here: the server
    /// cannot be reached from this machine) is refused: CheckLicense reports it not valid and shows
    /// no licence data, and applying it to a project (UpdateProjectLicense) keeps the project's
    /// old key in PostgreSQL and tells the browser that no licence was applied. The project's
    /// licence page (GetLicenseByProject) reads the destination of its first connection pair.
    /// </summary>
    public class LicenceTests
    {
        [Fact]
        public void A_key_the_licence_server_does_not_confirm_is_refused_and_not_kept()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));
            var projects = new ProjectRepositoryPostgre(database, retry);
            var context = new UserContext { CustomerId = Guid.NewGuid(), UserId = Guid.NewGuid() };
            var project = new ProjectEntry { Id = Guid.NewGuid(), CustomerId = context.CustomerId, Domain = "contoso-x14.test", CreatedBy = context.UserId, CreatedOn = DateTime.UtcNow };
            projects.Insert(project);
            projects.SetLicense(new ProjectLicenseEntry { ProjectId = project.Id, LicenseKey = "old-key", UpdatedOn = DateTime.UtcNow });

            var applied = new List<bool>();
            var browser = Fake<IWebEventsToBrowser>.Create(new Dictionary<string, object>
            {
                ["OnLicenseApplied"] = (Func<object[], object>)(args => { applied.Add((bool)args[0]); return Task.CompletedTask; })
            });
            var web = WebFakes.Web(database, context, new Dictionary<string, object>
            {
                ["LicenseManager"] = new LicenseManager(new ServerLicenseVerifier(new MemoryCacheProvider()), projects),
                ["ProjectConnectionRepository"] = new ProjectConnectionRepositoryPostgre(database, retry),
                ["PlatformConnectionRepository"] = new PlatformConnectionRepositoryPostgre(database, retry),
            });
            var controller = WebFakes.Controller<LicenseController>(
                Fake<IConfigControllerDependencies>.Create(new Dictionary<string, object> { ["CommonDependencies"] = web }), browser);
            var key = "X14-" + Guid.NewGuid().ToString("N");

            var checkedKey = controller.CheckLicense(new LicenseCheckParameters { Key = key, Domain = project.Domain, DestinationPlatform = (int)DestinationPlatform.Office });
            Assert.NotEqual(LicenseStatus.Valid, checkedKey.Value.State);
            Assert.Null(checkedKey.Value.Data);
            Assert.False(controller.CheckLicense(new LicenseCheckParameters { Key = " ", Domain = project.Domain }).Success);

            // Without a connection pair the project has no destination to check the key against.
            Assert.False(controller.GetLicenseByProject(project.Id).Success);
            Assert.False(controller.UpdateProjectLicense(new ProjectLicenseUpdateParameters { ProjectId = project.Id, Key = key }).Success);
            ConfigurationsTests.Connect(database, context.CustomerId, project.Id, context.UserId, project.Domain);

            var page = controller.GetLicenseByProject(project.Id);
            Assert.True(page.Success, page.Status.Message);
            Assert.NotEqual(LicenseStatus.Valid, page.Value.State);
            var update = controller.UpdateProjectLicense(new ProjectLicenseUpdateParameters { ProjectId = project.Id, Key = key });
            Assert.True(update.Success, update.Status.Message);
            Assert.NotEqual(LicenseStatus.Valid, update.Value.LicenseInfo.State);
            Assert.Equal("old-key", projects.GetLicense(project.Id).LicenseKey);
            Assert.Equal(new[] { false, false }, applied);
        }
    }
}
