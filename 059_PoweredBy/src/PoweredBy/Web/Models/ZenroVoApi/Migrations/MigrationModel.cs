/*
 * Summary HAL representation of one migration, with a self link built from its Id and a link to
 * its project from ProjectId.
 */
using System;
using WebApi.Hal;

namespace PoweredBy.Web.Models.ZenroVoApi.Migrations;

public class MigrationModel : Representation
{
    public MigrationModel()
    {
        Rel = LinkTemplates.Migrations.Migration.Rel;
    }
        
    public Guid Id { get; set; }

    public Guid ProjectId { get; set; }

    public string Name { get; set; }

    protected override void CreateHypermedia()
    {
        Href = LinkTemplates.Migrations.Migration.CreateLink(new
        {
            MigrationId = Id,
        }).Href;

        Links.Add(
            LinkTemplates.Projects.Project.CreateLink(new
                {
                    ProjectId = ProjectId
                }
            ));
    }
}
