/*
 * Groups a source and a destination connection model with a project name, project and
 * configuration ids, and one flag per connection marking it as existing.
 */
using System;
using PoweredBy.Web.Models.Connections;

namespace PoweredBy.Web.Models
{
    public class UploadedConfigDataModel
    {
        public ConnectionsSourceModel SourceConnection { get; set; }

        public ConnectionsDestinationModel DestinationConnection { get; set; }

        public string ProjectName { get; set; }

        public Guid ProjectId { get; set; }

        public Guid ConfigurationId { get; set; }

        public bool IsExistingSourceConnection { get; set; }

        public bool IsExistingDestinationConnection { get; set; }
    }
}
