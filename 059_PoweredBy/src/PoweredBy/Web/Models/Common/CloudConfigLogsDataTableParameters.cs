/*
 * Data table parameters for cloud config logs, scoped by project and import name.
 */
using System;

namespace PoweredBy.Web.Models.Common
{
    public class CloudConfigLogsDataTableParameters : BaseDataTableParameters
    {
        public Guid ProjectId { get; set; }
        public string ImportName { get; set; }
        public string FilterImportName { get; set; }
        /// <summary>
        /// The action and item type filters are integers, not names.
        /// </summary>
        public int FilterAction { get; set; }
        public string FilterDescription { get; set; }
        public string FilterClientVersion { get; set; }
        public int FilterCloudConfigItemType { get; set; }
    }
}
