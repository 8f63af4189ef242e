using System;
using System.Web;

namespace PoweredBy.Web.Models.Projects
{
    public class UploadConfigurationResultModel
    {
        public UploadConfigurationResultModel() { }

        /// <summary>
        /// Both ids are plain Guids, so an unset one reads as Guid.Empty, not null.
        /// </summary>
        public Guid ProjectId { get; set; }
        public Guid ConfigurationId { get; set; }
    }
}
