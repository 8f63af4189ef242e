/*
 * Summary HAL representation of one migration history entry, with a self link built from the
 * migration id and archive id.
 */
using System;
using WebApi.Hal;

namespace PoweredBy.Web.Models.ZenroVoApi.Migrations;

public class MigrationHistoryModel : Representation
{
    public MigrationHistoryModel()
    {
        Rel = LinkTemplates.Migrations.History.Rel;
    }

    public int ArchiveId { get; set; }

    public Guid MigrationId { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime CompletedDate { get; set; }

    protected override void CreateHypermedia()
    {
        Href = LinkTemplates.Migrations.History.CreateLink(new
        {
            MigrationId = MigrationId,
            ArchiveId = ArchiveId
        }).Href;
    }
}
