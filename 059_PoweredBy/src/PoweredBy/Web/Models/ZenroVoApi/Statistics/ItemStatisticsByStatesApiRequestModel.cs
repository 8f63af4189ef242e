/*
 * Describes a request for one configuration's item statistics, limited to the listed migration
 * states and fetched one filtered page at a time.
 */
using mireza.Migration.Core;
using System;
using System.Collections.Generic;

namespace PoweredBy.Web.Models.ZenroVoApi.Statistics
{
    public class ItemStatisticsByStatesApiRequestModel
    {
        public Guid ConfigurationId { get; set; }

        public List<MigrationState> States { get; set; }

        public int PageNumber { get; set; }

        public int PageSize { get; set; }

        public string Filter { get; set; }
    }
}
