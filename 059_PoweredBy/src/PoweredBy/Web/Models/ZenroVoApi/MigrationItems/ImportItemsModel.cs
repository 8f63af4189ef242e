/*
 * Two HAL representations for importing migration items. ImportItemsModel builds its own link from
 * the migration id and overwrite flag, and adds a link to the state check. ImportItemsStateModel
 * links to that same state check. Both share the ImportItems rel, so they are grouped under one
 * relation.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;
using WebApi.Hal;

namespace PoweredBy.Web.Models.ZenroVoApi.MigrationItems;

public class ImportItemsModel : Representation
{
    public ImportItemsModel()
    {
        Rel = LinkTemplates.MigrationItems.ImportItems.Rel;
    }

    public Guid MigrationId { get; set; }

    public bool Overwrite { get; set; }

    protected override void CreateHypermedia()
    {
        Href = LinkTemplates.MigrationItems.ImportItems.CreateLink(new
        {
            MigrationId = MigrationId,
            Overwrite = Overwrite
        }).Href;
        // Gives the client the link to poll for the import's progress.
        Links.Add(
            LinkTemplates.MigrationItems.CheckImportItemsState.CreateLink(new
            {
                MigrationId = MigrationId
            }));
    }
}
public class ImportItemsStateModel : Representation
{
    public ImportItemsStateModel()
    {
        Rel = LinkTemplates.MigrationItems.ImportItems.Rel;
    }

    public Guid MigrationId { get; set; }

    public ImportMigrationItemsState State { get; set; }

    protected override void CreateHypermedia()
    {
        Href = LinkTemplates.MigrationItems.CheckImportItemsState.CreateLink(new
        {
            MigrationId = MigrationId
        }).Href;
    }
}
