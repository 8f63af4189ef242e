using mireza.Migration.Core;
using System;
using System.Linq;
using System.Threading;
using mireza.Common;
using Microsoft.Graph.Models;

// GetChannelByName was missing from the sources (declared in IGraphServiceReader). Written from
// its callers (TeamsGroupImporter, TeamPlannerImporter): the team's channel whose display name
// matches (case-insensitive), or null.
internal sealed partial class GraphServiceReader2
{
    public Microsoft.Graph.Models.Channel GetChannelByName(string groupId, string name)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));
        if (string.IsNullOrEmpty(name))
            return null;

        var escaped = name.Replace("'", "''");
        var response = TaskHelper.ExecuteSyncTask(() => GetApplicationClient().Teams[groupId].Channels.GetAsync(
            requestConfiguration => requestConfiguration.QueryParameters.Filter = $"displayName eq '{escaped}'",
            CancellationToken.None));

        return response?.Value?.FirstOrDefault(c => string.Equals(c.DisplayName, name, StringComparison.OrdinalIgnoreCase));
    }
}
