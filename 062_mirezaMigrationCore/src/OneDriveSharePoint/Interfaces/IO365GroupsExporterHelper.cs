/*
 * Adds a group id, a Teams URL and a connection test by group name to group export.
 */
using System;
using mireza.Migration.Core.Groups;

namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
   public interface IO365GroupsExporterHelper : IGroupsExporterHelper
   {
      Guid GroupId { get; }
      string UnifiedGroupMicrosoftTeamUrl { get; }
      void TestConnectionGetGroupDetails(string groupName);
   }
}
