/*
 * Request body for a bulk restart, naming a configuration, a list of MigrationState values and a
 * trace flag.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core;

namespace PoweredBy.Web.Models.ZenroVoApi.Statistics
{
    public class BulkRestartMigrationItemsByStatesApiRequestModel
    {
        public Guid ConfigurationId { get; set; }
        public bool EnableTrace { get; set; }
        public List<MigrationState> States { get; set; }

    }
}
