/*
 * Wraps one page of item statistics in a paged representation whose links use the migration-items
 * statistics template.
 */
using System.Collections.Generic;

namespace PoweredBy.Web.Models.ZenroVoApi.Statistics
{
    public class ListItemStatisticModel : PagedRepresentation<ItemStatisticModel>
    {
        /// <summary>
        /// Passes every argument unchanged to the base and adds only the fixed link template.
        /// </summary>
        public ListItemStatisticModel(IList<ItemStatisticModel> items, int totalResults, int totalPages, int pageNumber, int pageSize, object parameters)
            : base(items, totalResults, totalPages, pageNumber, pageSize, LinkTemplates.Statistics.MigrationItemsStatistics, parameters)
        {
        }
    }
}
