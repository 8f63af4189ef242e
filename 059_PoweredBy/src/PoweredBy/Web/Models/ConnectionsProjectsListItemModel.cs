/*
 * Immutable row that describes one project in a list, with its ID, name, connection summaries,
 * licenses text and archived flag, all fixed by the constructor.
 */
using System.Collections.Generic;

namespace PoweredBy.Web.Models
{
    public class ConnectionsProjectsListItemModel
    {
        /// <summary>
        /// The constructor always overwrites this empty-string default, so ProjectName is null if a
        /// null name is passed in.
        /// </summary>
        private readonly string _projectName = string.Empty;

        public ConnectionsProjectsListItemModel(string projectId, string projectName, IEnumerable<ConnectionSummaryModel> connections, string licenses, bool isArchived)
        {
            ProjectId = projectId;
            _projectName = projectName;
            Connections = connections;
            Licenses = licenses;
            IsArchived = isArchived;
        }

        public string ProjectId { get; }

        public string ProjectName { get => _projectName; }

        public IEnumerable<ConnectionSummaryModel> Connections { get; }

        public string Licenses { get; }

        public bool IsArchived { get; }
    }
}
