/*
 * Detailed HAL representation of one migration history entry, adding platforms and destination
 * domain to the summary fields. The self link uses both MigrationId and ArchiveId, and a second
 * link points to the owning migration.
 */
using System;
using WebApi.Hal;

namespace PoweredBy.Web.Models.ZenroVoApi.Migrations;

public class MigrationHistoryDetailsModel : Representation
{
    public MigrationHistoryDetailsModel()
    {
        Rel = LinkTemplates.Migrations.History.Rel;
    }
        
    public int ArchiveId { get; set; }

    public Guid MigrationId { get; set; }

    public DateTime StartDate { get; set; }
    public DateTime CompletedDate { get; set; }

    public string SourcePlatform { get; set; }
    public string DestinationPlatform { get; set; }

    public string DestinationDomain { get; set; }

    protected override void CreateHypermedia()
    {
        Href = LinkTemplates.Migrations.History.CreateLink(new
        {
            MigrationId = MigrationId,
            ArchiveId = ArchiveId
        }).Href;

        // Lets a client go from the history entry back to its migration.
        Links.Add(LinkTemplates.Migrations.Migration.CreateLink(new {MigrationId = MigrationId}));
    }
}
