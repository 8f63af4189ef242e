/*
 * Extends the groups exporter helper with a Teams URL, channel-message export and a group-name
 * connection test.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Groups;

namespace mireza.Migration.ExchangeWS.O365Group
{
    public interface IO365GroupsExporterHelper : IGroupsExporterHelper
    {
        string UnifiedGroupMicrosoftTeamUrl { get; }

        void ExportChannelMessages();

        void TestConnectionGetGroupDetails(string groupName);
    }
}
