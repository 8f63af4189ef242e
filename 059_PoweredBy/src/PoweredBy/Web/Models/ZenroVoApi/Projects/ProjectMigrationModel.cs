/*
 * Short HAL view of a migration within a project, taking its Rel from the migration link template
 * and filling its Href from Id.
 */
using System;
using WebApi.Hal;

namespace PoweredBy.Web.Models.ZenroVoApi.Projects
{
    public class ProjectMigrationModel : Representation
    {
        public ProjectMigrationModel()
        {
            Rel = LinkTemplates.Migrations.Migration.Rel;
        }

        public Guid Id { get; set; }
        public string Name { get; set; }

        protected override void CreateHypermedia()
        {
            Href = LinkTemplates.Migrations.Migration.CreateLink(new { id = Id }).Href;
        }
    }
}
