/*
 * Request shapes for creating a named project and for attaching source and destination connections
 * to a project.
 */
namespace PoweredBy.Web.Models
{
    public class NewConnectionsProject
    {
        public string Name { get; set; }
    }

    public class NewProjectConnectionModel
    {
        public string ProjectId { get; set; }
        public int SourceConnectionId { get; set; }
        public int DestinationConnectionId { get; set; }
    }
}
