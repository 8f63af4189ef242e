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

        /// <summary>
        /// The uploaded file that still has to be extracted into the project, when the upload
        /// brought one (empty when the configuration file was all).
        /// </summary>
        public string FileToken { get; set; }
        public string FileName { get; set; }
    }
}
