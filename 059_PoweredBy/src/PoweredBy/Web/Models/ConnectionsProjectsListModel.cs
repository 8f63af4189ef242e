/*
 * Wraps a sequence of project list rows and exposes it read-only as ConnectionsProjects. The same
 * reference is reachable inside the assembly through items.
 */
using System.Collections.Generic;

namespace PoweredBy.Web.Models
{
    public class ConnectionsProjectsListModel
    {
        internal readonly IEnumerable<ConnectionsProjectsListItemModel> items;

        public ConnectionsProjectsListModel(IEnumerable<ConnectionsProjectsListItemModel> items)
        {
            this.items = items;
        }

        public IEnumerable<ConnectionsProjectsListItemModel> ConnectionsProjects { get => items; }
    }
}
