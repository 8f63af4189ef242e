namespace PoweredBy.Web.Models.Connections
{
    using System.Collections.Generic;

    /// <summary>
    /// Model which is returned by the get connections list.
    /// </summary>
    public class ConnectionsListModel
    {
        /// <summary>
        /// Initializes a new instance of the ConnectionsListModel class.
        /// </summary>
        public ConnectionsListModel()
        {
        }

        /// <summary>
        /// Both lists start empty, so a response with no connections serializes as empty arrays
        /// rather than null.
        /// </summary>
        public List<ConnectionsSourceModel> SourceConnections { get; set; } = new List<ConnectionsSourceModel>();

        public List<ConnectionsDestinationModel> DestinationConnections { get; set; } = new List<ConnectionsDestinationModel>();
    }
}
