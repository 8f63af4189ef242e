/*
 * Declares group export: listing all groups, fetching one group by id, and processing a group into
 * statistics through an import monitor.
 */
using System.Collections.Generic;
using mireza.Migration.Core.Interfaces;

namespace mireza.Migration.Core.Groups
{
   public interface IGroupsExporterHelper
   {
      IEnumerable<InternalSystemGroup> GetGroups();

      InternalSystemGroup GetGroup(string groupId);

      void ProcessGroup(UserStatistics statistics, UserConfiguration user, IImportMonitor monitor);
   }
}
