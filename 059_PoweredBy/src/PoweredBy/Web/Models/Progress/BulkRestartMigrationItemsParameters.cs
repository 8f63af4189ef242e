/*
 * Request to restart the items of one configuration that are in the listed states, with tracing
 * off unless set.
 */
using mireza.Migration.Core;
using System;
using System.Collections.Generic;
using System.Web;

namespace PoweredBy.Web.Models.Progress
{
    public class BulkRestartMigrationItemsParameters
    {
        [ConfigBinding(ColumnRole.Binary)]
        public Guid ConfigurationId { get; set; }
        public List<MigrationState> States { get; set; }

        public bool EnableTrace { get; set; } = false;
    }
}
