/*
 * Full HAL representation of one migration, including state, timestamps and three settings blocks.
 * The link overrides build the self link from Id, always add a project link, and add a parent
 * migration link only when one exists.
 */
using System;
using WebApi.Hal;

namespace PoweredBy.Web.Models.ZenroVoApi.Migrations;

public class MigrationDetailsModel : Representation
{
    public MigrationDetailsModel()
    {
        Rel = LinkTemplates.Migrations.Migration.Rel;
    }
    
    public Guid Id { get; set; }

    public Guid ProjectId { get; set; }

    public string Name { get; set; }

    public string Source { get; set; }

    public string Destination { get; set; }

    public string MigrationProcessState { get; set; }

    public DateTime CreatedOn { get; set; }

    public DateTime ChangedOn { get; set; }

    public Guid? ParentId { get; set; }

    /// <summary>
    /// Typed as object, so settings of any shape serialize as given.
    /// </summary>
    public object SourceSettings { get; set; }

    public object DestinationSettings { get; set; }

    public object GeneralSettings { get; set; }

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
        // Migrations without a parent get no parent link rather than one with an empty id.
        if (ParentId.HasValue)
        {
            Links.Add(
                LinkTemplates.Migrations.ParentMigration.CreateLink(new
                {
                    ParentId = ParentId
                }
            ));
        }
    }
}
