/*
 * Request model for creating a batch: a list of ids together with the configuration name, tags and
 * the batch type to record with it.
 */
using PoweredBy.Common.Models;
using System.Collections.Generic;
using System.Web;

namespace PoweredBy.Web.Controllers
{
    public class BatchCreateModel
    {
        public List<int> Ids { get; set; }
        public string ConfigurationName { get; set; }
        public string Tags { get; set; }
        public MelveVia.Grpc.Common.Models.Enums.MigrationItemsBatchType BatchConfigurationType { get; set; }  // the batch type stored with the configuration (ConfigurationEntry.MigrationItemsBatchType)
    }
}
