/*
 * Bundles what the processing of one Teams channel's messages needs: the SharePoint Online
 * service, the OneDrive importer, the group id, channel details, chat ids and the channel URL. A
 * new instance marks the channel private and starts with an empty chat list and an empty URL.
 */
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;

using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class MicrosoftTeamChannelMessageArgs
    {
        public MicrosoftTeamChannelMessageArgs()
        {
        }

        public ISharePointOnlineService SharePointOnlineService { get; set; }

        public IOneDriveImporter OneDriveImporter { get; set; }

        public Guid GroupId { get; set; }

        public Dictionary<string, object> ChannelDetails { get; set; }

        public List<string> ChatIds { get; set; } = new List<string>();

        public bool IsPrivateChannel { get; set; } = true;

        public string ChannelUrl { get; set; } = string.Empty;

        public bool IsLastChannelToProcess { get; set; }
    }
}
