/*
 * A paged HAL list of migrations, built on the migrations list link template with the page number
 * and size as route values.
 */
using System.Collections.Generic;

namespace PoweredBy.Web.Models.ZenroVoApi.Migrations;

public class ListMigrationModel : PagedRepresentation<MigrationModel>
{
    public ListMigrationModel(IList<MigrationModel> items, 
        int totalResults, int totalPages, int pageNumber, int pageSize) :
        base(items, totalResults, totalPages, pageNumber, pageSize, LinkTemplates.Migrations.ListMigrations,
            new
            {
                pageNumber,
                pageSize //add-on first page link reference (first link item) 
            })
    {
    }
}
