/*
 * A paged HAL list of a migration's history entries, built on the migration history list link
 * template with the migration id and paging values as route values.
 */
using System;
using System.Collections.Generic;

namespace PoweredBy.Web.Models.ZenroVoApi.Migrations;

public class ListMigrationHistoryModel : PagedRepresentation<MigrationHistoryModel>
{
    public ListMigrationHistoryModel(Guid migrationId, IList<MigrationHistoryModel> items,
        int totalResults, int totalPages, int pageNumber, int pageSize) :
        base(items, totalResults, totalPages, pageNumber, pageSize, LinkTemplates.Migrations.ListHistories,
            new
            {
                migrationId,
                pageNumber,
                pageSize //add-on first page link reference (first link item) 
            })
    {
    }
}
