using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.SharePoint.O365Group.Interfaces;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;
using Constants = mireza.Migration.Core.Constants;

namespace mireza.Migration.SharePoint.O365Group
{
    /// <summary>
    /// Creates GraphSDK Tab Objects
    /// </summary>
    public class TeamChannelTabBuilder : ITeamChannelTabBuilder
    {
        #region private & public members

        private readonly Configuration _configuration;
        private readonly string _userId;

        #endregion private & public members

        #region Constructor

        /// <summary>
        /// Without a user id, _userId stays null and is passed on as null to tab records and
        /// document lookups.
        /// </summary>
        public TeamChannelTabBuilder(Configuration config)
        {
            ThrowIf.Argument.IsNull(config, nameof(config));
            _configuration = config;
        }

        public TeamChannelTabBuilder(Configuration config, string userId)
        {
            ThrowIf.Argument.IsNull(config, nameof(config));
            // An empty user id is rejected so document lookups are always scoped to a real user.
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            _configuration = config;
            _userId = userId;
        }

        #endregion Constructor

        #region TabBuilder Interface

        /// <summary>
        /// Builds a properly formatted <see cref="InternalTeamChannelTab"/> when converting a <see cref="TeamsTab"/> to the <see cref="InternalTeamChannelTab"/>
        /// </summary>
        /// <param name="tab"> The Team Tab being converted.</param>
        /// <param name="channelName"> The name of the channel that contains this tab.</param>
        /// <returns>A properly formatted <see cref="InternalTeamChannelTab"/>.</returns>
        public InternalTeamChannelTab BuildInternalTeamChannelTab(TeamsTab tab, string channelName)
        {
            ThrowIf.Argument.IsNull(tab, nameof(tab));
            ThrowIf.Argument.IsEmpty(channelName, nameof(channelName));

            var internalTeamChannelTab = new InternalTeamChannelTab(_configuration, _userId);
            internalTeamChannelTab.Id = tab.Id;
            internalTeamChannelTab.DisplayName = tab.DisplayName;
            // Null configuration fields become empty strings so later string handling does not
            // meet null; a tab with no Configuration or TeamsApp throws.
            internalTeamChannelTab.TabConfiguration = new TabConfiguration
            {
                EntityId = tab.Configuration.EntityId ?? string.Empty,
                ContentUrl = tab.Configuration.ContentUrl ?? string.Empty,
                WebsiteUrl = tab.Configuration.WebsiteUrl ?? string.Empty,
                RemoveUrl = tab.Configuration.RemoveUrl ?? string.Empty
            };
            internalTeamChannelTab.TeamsAppId = tab.TeamsApp.Id;
            internalTeamChannelTab.ChannelName = channelName;
            return internalTeamChannelTab;
        }

        /// <summary>
        /// Builds a properly formatted <see cref="TeamsTab"/> containing the information for an update call to the Microsoft Graph Api.
        /// </summary>
        /// <param name="srcTab">Contains the information for the source tab to use in determing how to build the request.</param>
        /// <param name="destTab">Contains the information for the destination tab to use in determing how to build the request.</param>
        /// <returns>A properly formatted <see cref="TeamsTab"/>.</returns>
        public TeamsTab BuildTeamsTabUpdate(InternalTeamChannelTab srcTab, InternalTeamChannelTab destTab)
        {
            ThrowIf.Argument.IsNull(srcTab, nameof(srcTab));
            ThrowIf.Argument.IsNull(destTab, nameof(destTab));

            var tab = new TeamsTab();
            tab.Id = destTab.Id;
            // Only a changed display name is sent; an unchanged one stays null so the update
            // leaves it alone.
            if (!string.Equals(srcTab.DisplayName, destTab.DisplayName))
            {
                tab.DisplayName = srcTab.DisplayName;
            }
            return tab;
        }

        /// <summary>
        /// Builds a properly formatted <see cref="TeamsTab"/> object for a PATCH (POST?) request containing the necessary information contained within the <see cref="InternalTeamChannelTab"/>
        /// </summary>
        /// <param name="sourceTab"> The Internal representation of the Channel Tab to convert to a TeamsTab.</param>
        /// <returns>A properly formatted <see cref="TeamsTab"/>.</returns>
        public TeamsTab BuildTeamsTab(InternalTeamChannelTab sourceTab)
        {
            ThrowIf.Argument.IsNull(sourceTab, nameof(sourceTab));

            string migratedPath = string.Empty;

            // Custom, wiki and list tabs carry JSON after the first "=" of the decoded content
            // URL; fewer than two parts or invalid JSON throws.
            if (IsCustomTeamsApp(sourceTab.TeamsAppId))
            {
                dynamic contentJObject = JObject.Parse(StringExtensions.Split(HttpUtility.UrlDecode(sourceTab.TabConfiguration.ContentUrl), "=", StringSplitOptions.RemoveEmptyEntries)[1]);
                var srcDocLocation = HttpUtility.UrlDecode((string)contentJObject.dest);

                // The migrated document is looked up by the full source URL built from siteUrl and
                // dest, matching either the raw or the encoded dest.
                var destination = $"https://{contentJObject.siteUrl}{contentJObject.dest}";

                // Documents
                var originalDocUrls = new List<string> { srcDocLocation, TeamsUrlResolver.EncodeReferenceUrl(srcDocLocation) };

                migratedPath = InternalDocumentRecord.TryFindExistingMigratedDocumentByNameAndBaseOriginalLocation(_configuration, _userId, destination, originalDocUrls)?.DestinationLocation;
                if (!string.IsNullOrEmpty(migratedPath) && string.Equals(sourceTab.TeamsAppId, Constants.TEAMS_TAB_WIKI_ID, StringComparison.OrdinalIgnoreCase))
                {
                    // Wiki targets are cut at ".aspx". Example: "/Pages/Home.aspx?x=1" becomes
                    // "/Pages/Home".
                    var index = migratedPath.IndexOf(".aspx");
                    if (index != -1)
                    {
                        migratedPath = migratedPath.Substring(0, index);
                    }
                }
            }
            else if (string.Equals(sourceTab.TeamsAppId, Constants.TEAMS_TAB_WEBSITE_ID, StringComparison.OrdinalIgnoreCase))
            {
                var urlListToCheck = new List<string>() { sourceTab.TabConfiguration.ContentUrl, TeamsUrlResolver.EncodeReferenceUrl(sourceTab.TabConfiguration.ContentUrl) };
                // The last path segment is the file name used for the lookup; a trailing "/" gives
                // an empty name.
                var aspxPath = sourceTab.TabConfiguration.ContentUrl.Split(new char[] { '/' });
                var fileName = aspxPath[aspxPath.Length - 1];

                migratedPath = InternalDocumentRecord.TryFindExistingMigratedDocumentByNameAndBaseOriginalLocation(_configuration, _userId, fileName, urlListToCheck)?.DestinationLocation;
            }
            else if (string.Equals(sourceTab.TeamsAppId, Constants.TEAMS_TAB_FILE_ID, StringComparison.OrdinalIgnoreCase))
            {
                // File tabs keep their original content URL unchanged.
                migratedPath = sourceTab.TabConfiguration.ContentUrl;
            }

            // Tabs of any other app, or with no migrated document found, yield null so the caller
            // can skip creating them.
            if (string.IsNullOrEmpty(migratedPath))
            {
                return null;
            }

            var appId = GetTeamsAppIdConvert(sourceTab.TeamsAppId);

            var tab = new TeamsTab
            {
                Configuration = new TeamsTabConfiguration
                {
                    ContentUrl = migratedPath,
                    OdataType = Constants.TEAMS_ODATA_TYPE
                },
                DisplayName = sourceTab.DisplayName,
                AdditionalData = new Dictionary<string, object>
                {
                    {"teamsApp@odata.bind", Constants.TEAMS_ODATA_URL_PREFIX+appId }
                }
            };

            return tab;
        }

        #endregion TabBuilder Interface

        #region Helpers

        /// <summary>
        ///  Determines whether or not the <paramref name="teamsAppId"/> is a custom or Wiki tab
        /// </summary>
        /// <param name="teamsAppId"> The AppId to check.</param>
        /// <returns>Whether or not the AppId is a custom or Wiki tab.</returns>
        private bool IsCustomTeamsApp(string teamsAppId)
        {
            return teamsAppId == Constants.TEAMS_TAB_CUSTOM_ID
                || teamsAppId == Constants.TEAMS_TAB_WIKI_ID
                || teamsAppId == Constants.TEAMS_TAB_LIST_ID;
        }

        /// <summary>
        ///  Gets the teams tab to use when creating or updating tab.
        /// </summary>
        /// <param name="teamsAppId"> The AppId to check.</param>
        /// <returns>Which teams tab to use in the request body</returns>
        private string GetTeamsAppIdConvert(string teamsAppId)
        {
            // Wiki becomes a list tab and custom or list become a file tab; any other id is sent
            // unchanged.
            string appId = teamsAppId;
            switch (teamsAppId)
            {
                case Constants.TEAMS_TAB_WIKI_ID:
                    appId = Constants.TEAMS_TAB_LIST_ID;
                    break;

                case Constants.TEAMS_TAB_CUSTOM_ID:
                    appId = Constants.TEAMS_TAB_FILE_ID;
                    break;

                case Constants.TEAMS_TAB_LIST_ID:
                    appId = Constants.TEAMS_TAB_FILE_ID;
                    break;
            }
            return appId;
        }

        #endregion Helpers
    }
}
