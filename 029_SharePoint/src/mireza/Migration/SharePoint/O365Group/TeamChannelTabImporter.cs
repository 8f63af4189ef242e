/*
 * Sets up the state for importing channel tabs into a destination Office 365 group. The
 * constructor builds a Graph writer and reader, a tab builder keyed by the import name, and a team
 * metadata manager bound to the group's SharePoint URL. Two helpers compare a source tab with a
 * destination tab and map a source id to a destination id through a list of team metadata entries,
 * which starts empty here.
 */
using Microsoft.Graph;
using NLog;
using mireza.Common;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.O365Group.Interfaces;
using mireza.Migration.SharePoint.O365Group.Service;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.SharePoint.O365Group.TeamsMetadata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.SharePoint.O365Group
{
    public partial class TeamChannelTabImporter :
        ITeamChannelTabImporter
    {
        private static readonly NLog.Logger Log =
            NLog.LogManager.GetCurrentClassLogger();

        private readonly ConfigurationResolver _configurationResolver;
        private readonly IGraphServiceWriter _serviceWriter;
        private readonly IGraphServiceReader _serviceReader;
        private readonly IUserStatistics _myUserStatistics;
        private readonly ITeamMetadataManager _teamMetadataManager;
        private readonly ITeamChannelTabBuilder _tabBuilder;

        private readonly string _myImportName;
        private readonly string _myDestinationGroupId;

        private string _destinationTeamId;

        /// <summary>
        /// Known mappings from source ids to destination ids by item type, searched by
        /// FindDestinationTabId.
        /// </summary>
        private List<TeamMetadataEntry> _teamMetadataEntries = new List<TeamMetadataEntry>();

        private List<TeamMetadataEntry> _newTeamMetadataEntries = new List<TeamMetadataEntry>();

        public TeamChannelTabImporter(Core.Configuration configuration, IUserStatistics statistics, Core.UserConfiguration userConfiguration, string destinationGroupId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            // ImportName must be non-empty because it is passed to the tab builder and kept as
            // this importer's import name.
            ThrowIf.Argument.IsEmpty(userConfiguration.ImportName, nameof(userConfiguration.ImportName));
            ThrowIf.Argument.IsEmpty(destinationGroupId, nameof(destinationGroupId));

            _myUserStatistics = statistics;
            _myImportName = userConfiguration.ImportName;
            _myDestinationGroupId = destinationGroupId;

            _configurationResolver = new ConfigurationResolver(configuration, false, false);

            var serviceFactory = new GraphServiceFactory();

            _serviceWriter = serviceFactory.CreateServiceWriter(_configurationResolver);

            _serviceReader = serviceFactory.CreateServiceReader(_configurationResolver);

            _tabBuilder = new TeamChannelTabBuilder(_configurationResolver.Configuration, _myImportName);

            // new Guid throws when destinationGroupId is not in a GUID format, so a bad id fails
            // construction before the SharePoint URL lookup.
            var destinationGroupIdGuid = new Guid(destinationGroupId);

            var sharePointUrl = _serviceReader.GetO365GroupSharePointUrl(destinationGroupIdGuid);

            // The metadata manager is tied to the group's SharePoint site URL looked up just
            // above.
            _teamMetadataManager = new TeamMetadataManager(_configurationResolver, _serviceReader, new OneDriveCsomClient(_configurationResolver), sharePointUrl);
        }

        /// <summary>
        /// Returns true when the display names differ or the website URLs in the tab configurations
        /// differ. A missing configuration on either side counts as a null URL, so null against
        /// null is equal and null against a URL differs. No other fields are compared.
        /// </summary>
        private bool TabDetailsDiffer(InternalTeamChannelTab source, InternalTeamChannelTab destination)
        {
            var differ = false;

            if (source.DisplayName != destination.DisplayName)
            {
                differ = true;
            }

            if (source.TabConfiguration?.WebsiteUrl != destination.TabConfiguration?.WebsiteUrl)
            {
                differ = true;
            }

            return differ;
        }

        /// <summary>
        /// Returns the destination id of the first entry whose type and source id both match, or an
        /// empty string when no entry matches.
        /// </summary>
        private string FindDestinationTabId(string sourceId, TeamMetadataItemType type)
        {
            var foundType = type;
            var foundId = sourceId;

            var destinationId = string.Empty;
            // String == is ordinal and case-sensitive, so ids that differ only in case do not
            // match.
            var entry = _teamMetadataEntries.FirstOrDefault(s => s.TeamMetadataItemType == foundType && s.TeamMetadataSourceId == foundId);

            if (entry != null)
            {
                destinationId = entry.TeamMetadataDestinationId;
            }

            Log.Trace("{Destination} {Source} {Type}", destinationId, foundId, foundType);

            return destinationId;
        }
    }
}
