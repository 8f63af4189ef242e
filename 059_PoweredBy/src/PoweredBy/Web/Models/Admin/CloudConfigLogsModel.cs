/*
 * One cloud config log row: action, description, caller IP, date, action time text, import name,
 * client version and an item type flag.
 */
using System;
using PoweredBy.DataAccess.Models;
using PoweredBy.Web.Models.Common;

namespace PoweredBy.Web.Models.Admin
{
    using mireza.Migration.Core;

    public class CloudConfigLogsModel
    {
        public string Action { get; set; }
        public string Description { get; set; }
        public string IpAddress { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// ActionTime is text, kept apart from the DateTime value in Date.
        /// </summary>
        public string ActionTime { get; set; }
        public string ImportName { get; set; }
        public string ClientVersion { get; set; }
        public bool CloudConfigItemType { get; set; }
    }
}
