/*
 * Wraps a list of tag strings.
 */
using System.Collections.Generic;

namespace PoweredBy.Web.Models.Connections.Batches
{
    public class AvailableTagsModel
    {
        public List<string> Tags { get; set; }
    }
}
