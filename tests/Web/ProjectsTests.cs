using MelveVia.Grpc.Common.Models;
using mireza.Common;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Web.Common;
using PoweredBy.Web.Controllers;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Projects;
using Tests.Data;

namespace Tests.Web
{
    /// <summary>
    /// X3 projects: a customer adds a project (ProjectsController.AddProject), which stores the
    /// project and its first configuration in the platform database (PostgreSQL); a second project
    /// of the same domain is refused; renaming the project (RenameProject) stores the new domain.
    /// </summary>
    public class ProjectsTests
    {
        [Fact]
        public void Customer_adds_a_project_stored_in_postgresql_and_renames_it()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));
            var projects = new ProjectRepositoryPostgre(database, retry);
            var configurations = new ConfigurationRepositoryPostgre(database, retry);
            var context = new UserContext { CustomerId = Guid.NewGuid(), UserId = Guid.NewGuid() };

            var web = WebFakes.Web(database, context, new Dictionary<string, object>());
            var data = Fake<IDataAccessDependencies>.Create(new Dictionary<string, object>
            {
                ["ProjectRepository"] = projects,
                ["ConfigurationRepository"] = configurations
            });
            var controller = WebFakes.Controller<ProjectsController>(
                Fake<IConfigControllerDependencies>.Create(new Dictionary<string, object> { ["CommonDependencies"] = web }), data, web, database);

            var added = controller.AddProject(new NewProjectModel { DomainName = "Contoso-X3.test", ConfigurationName = "First batch" });
            Assert.True(added.Status.Success);
            var project = projects.GetById(added.Value.ProjectId);
            Assert.Equal(("contoso-x3.test", context.CustomerId), (project.Domain, project.CustomerId));
            var configuration = configurations.GetById(added.Value.ConfigurationId);
            Assert.Equal(("First batch", project.Id), (configuration.Name, configuration.ProjectId));
            // The stored configuration (encrypted with its id) carries the same name.
            Assert.Equal("First batch", ConfigurationUtils.DeserializeConfiguration(configuration.Configuration, configuration.Id).ConfigurationName);

            Assert.False(controller.AddProject(new NewProjectModel { DomainName = "contoso-x3.TEST", ConfigurationName = "Again" }).Status.Success);
            Assert.Single(projects.GetProjectsByCustomerId(context.CustomerId));

            var renamed = controller.RenameProject(new RenameProjectModel { ProjectId = project.Id, Name = "fabrikam-x3.test" });
            Assert.True(renamed.Status.Success);
            Assert.Equal("fabrikam-x3.test", projects.GetById(project.Id).Domain);
        }
    }
}
