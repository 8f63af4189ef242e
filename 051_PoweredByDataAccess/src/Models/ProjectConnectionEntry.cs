/*
 * Links a project to an optional source and destination connection by id, recording who created
 * the link and when.
 */
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Helpers;
using System;

namespace PoweredBy.DataAccess.Models
{
    public class ProjectConnectionEntry : EntityBase<int>
    {
        public Guid ProjectId { get; set; }
        public int? SourceConnectionId { get; set; }
        public int? DestinationConnectionId { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
