/*
 * Lists groups, fetches one group by id, and processes a group for a user with the given
 * statistics and import monitor.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.Groups
{
    public interface IGroupsExporterHelper
    {
        IEnumerable<InternalSystemGroup> GetGroups();

        InternalSystemGroup GetGroup(string groupId);

        void ProcessGroup(UserStatistics statistics, UserConfiguration user, IImportMonitor monitor);
    }
}
