/*
 * Pairs a project's Guid with an integer connection id.
 */
using System;

namespace PoweredBy.Web.Models
{
    public class AddProjectConnectionModel
    {
        public Guid ProjectId { get; set; }

        public int ProjectConnectionId { get; set; }
    }
}
