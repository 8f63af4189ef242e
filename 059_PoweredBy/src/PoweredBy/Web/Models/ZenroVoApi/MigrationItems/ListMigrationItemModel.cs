/*
 * A paged HAL list of a migration's items; the anonymous object supplies the migration id and
 * filter as route values for the list links.
 */
using System;
using System.Collections.Generic;

namespace PoweredBy.Web.Models.ZenroVoApi.MigrationItems;

public class ListMigrationItemModel : PagedRepresentation<MigrationItemModel>
{
    public ListMigrationItemModel(Guid migrationId, IList<MigrationItemModel> items,
        int totalResults, int totalPages, int pageNumber, int pageSize, string filter) :
        base(items, totalResults, totalPages, pageNumber, pageSize, LinkTemplates.MigrationItems.List,
            new
            {
                migrationId,
                filter //add-on first page link reference (first link item)
            })
    {
    }
}
