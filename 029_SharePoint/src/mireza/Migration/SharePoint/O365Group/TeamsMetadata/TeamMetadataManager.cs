/*
 * Stores team migration metadata in SharePoint lists on one site. CSOM creates lists and reads or
 * writes items, and Microsoft Graph finds and deletes lists. SetUpMetadata must run for a title
 * before GetMetadataIdByListTitle can return that title's id: it finds the list by name through
 * Graph or creates it with four fields, then caches the title-to-id pair. UpdateMetadata and
 * GetMetadataItems take that id and convert between TeamMetadataEntry objects and rows of the four
 * field values, with an ID when known. The constructor, SetUpMetadata, UpdateMetadata and
 * GetMetadataItems log errors and rethrow them.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.O365Group.Interfaces;
using Microsoft.Graph.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.SharePoint.O365Group.TeamsMetadata
{
    public class TeamMetadataManager : ITeamMetadataManager
    {

        private static readonly Logger Logger = NLog.LogManager.GetLogger(nameof(TeamMetadataManager));
        private readonly IOneDriveCsom csom;
        private readonly IGraphServiceReader graphServiceReader;
        private readonly string siteUrl;
        private readonly string siteId;
        /// <summary>
        /// Title-to-list-id cache for this instance, filled only by SetUpMetadata. Ids are kept as
        /// strings and parsed as Guids when list items are read or written.
        /// </summary>
        private readonly Dictionary<string, string> metadataListIds = new Dictionary<string, string>();
        /// <summary>
        /// These are the four columns created on a new list and requested by GetMetadataItems.
        /// UpdateMetadata writes the same four names, and ID is handled separately.
        /// </summary>
        private static readonly List<string> fieldNames = new List<string>
        {
            TeamMetadataConstants.TeamMetadataSourceId,
            TeamMetadataConstants.TeamMetadataDestinationId,
            TeamMetadataConstants.TeamMetadataItemType,
            TeamMetadataConstants.TeamMetadataAdditionalData,
        };
        /// <summary>
        /// The site id is looked up once here. The Graph calls in GetMetadataId and RemoveList use
        /// it, while the CSOM calls use siteUrl. A failed lookup is logged and rethrown, so no
        /// instance is made.
        /// </summary>
        public TeamMetadataManager(IConfigurationResolver configuration, IGraphServiceReader graphServiceReader, IOneDriveCsom csom, string siteUrl)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(graphServiceReader, nameof(graphServiceReader));
            ThrowIf.Argument.IsNull(csom, nameof(csom));
            ThrowIf.Argument.IsNull(siteUrl, nameof(siteUrl));
            try
            {
                this.siteUrl = siteUrl;
                this.graphServiceReader = graphServiceReader;
                this.csom = csom;
                this.siteId = this.csom.GetSiteIdByUrl(this.siteUrl);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to create {0}", nameof(TeamMetadataManager));
                throw;
            }
        }

        /// <summary>
        /// Gets the metadata identifier by list title.
        /// </summary>
        /// <param name="listTitle">The list title.</param>
        /// <returns>System.String.</returns>
        public string GetMetadataIdByListTitle(string listTitle)
        {
            // Reads only the cache and makes no Graph call. A title not yet passed to
            // SetUpMetadata on this instance returns an empty string and logs a warning.
            string metadataId = string.Empty;
            string value;
            if (this.metadataListIds.TryGetValue(listTitle, out value))
            {
                metadataId = value;
            }
            else
            {
                Logger.Warn("Metadata list not found by list list title : ", listTitle);
            }

            return metadataId;
        }

        /// <summary>
        /// Sets up the metadata.
        /// </summary>
        /// <param name="metadataListTitle">The metadata list title.</param>
        public void SetUpMetadata(string metadataListTitle)
        {
            // A title already cached returns at once, so repeated calls for one title on this
            // instance do no lookups.
            ThrowIf.Argument.IsEmpty(metadataListTitle, nameof(metadataListTitle));
            try
            {
                Logger.Trace("Setting up metadata list {0}", metadataListTitle);
                if (this.metadataListIds.ContainsKey(metadataListTitle))
                {
                    return;
                }

                if (string.IsNullOrEmpty(metadataListTitle))
                {
                    throw new ArgumentNullException(metadataListTitle);
                }

                // A 51-character title throws ArgumentException, which the catch below logs and
                // rethrows.
                if (metadataListTitle.Length > 50)
                {
                    throw new ArgumentException($"The {nameof(metadataListTitle)} must not exceed list title char limit {50}");
                }

                // An existing list whose name matches, ignoring case, is reused as it is, without
                // checking its fields.
                string metadataId = this.GetMetadataId(metadataListTitle);
                if (!string.IsNullOrEmpty(metadataId))
                {
                    Logger.Trace("Metadata list found by list title {0}", metadataListTitle);
                }
                else
                {
                    Logger.Trace("Creating metadata list {0}", metadataListTitle);
                    // A new generic list gets one field per entry in fieldNames, each built from
                    // SharePointHelper.NoteFieldSchema.
                    InternalSharePointList sharePointList = this.csom.CreateSharePointList(this.siteUrl, metadataListTitle, true, (int)Microsoft.SharePoint.Client.ListTemplateType.GenericList, false, false);
                    metadataId = sharePointList.Id.ToString();
                    foreach (string field in fieldNames)
                    {
                        string fieldXml = SharePointHelper.NoteFieldSchema(field);
                        this.csom.CreateListFieldFromXml(this.siteUrl, field, sharePointList.Id, fieldXml, false);
                    }
                }

                // The cache is written only after lookup or creation has succeeded.
                if (!this.metadataListIds.ContainsKey(metadataListTitle))
                {
                    this.metadataListIds.Add(metadataListTitle, metadataId);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to setup metadata list id by title {0}", metadataListTitle);
                throw;
            }
        }

        /// <summary>
        /// Updates the metadata.
        /// </summary>
        /// <param name="metadataListId">The metadata list id.</param>
        /// <param name="metadata">The metadata.</param>
        /// <param name="updateExistingItems">if set to <c>true</c> [update existing items].</param>
        public void UpdateMetadata(string metadataListId, List<TeamMetadataEntry> metadata, bool updateExistingItems = false)
        {
            // Sends all entries in one BulkInsertListItems call and passes updateExistingItems
            // through as updateExisting. An empty list does nothing and a null list throws.
            ThrowIf.Argument.IsEmpty(metadataListId, nameof(metadataListId));
            ThrowIf.Argument.IsNull(metadata, nameof(metadata));
            try
            {
                if (!metadata.Any())
                {
                    return;
                }

                Logger.Trace("Updating metadata list - metadataListId : {0}", metadataListId);
                List<List<KeyValuePair<string, string>>> all = new List<List<KeyValuePair<string, string>>>();
                foreach (var item in metadata)
                {
                    List<KeyValuePair<string, string>> row = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>(TeamMetadataConstants.TeamMetadataSourceId, item.TeamMetadataSourceId),
                        new KeyValuePair<string, string>(TeamMetadataConstants.TeamMetadataDestinationId, item.TeamMetadataDestinationId),
                        new KeyValuePair<string, string>(TeamMetadataConstants.TeamMetadataItemType, item.TeamMetadataItemType.ToString()),
                        new KeyValuePair<string, string>(TeamMetadataConstants.TeamMetadataAdditionalData, item.TeamMetadataAdditionalData),
                    };
                    // Example: an entry with ListItemId 12 becomes five pairs, the last being ID
                    // "12", while ListItemId 0 gives only the four field pairs.
                    if (item.ListItemId > 0)
                    {
                        row.Add(new KeyValuePair<string, string>(TeamMetadataConstants.ID, item.ListItemId.ToString()));
                    }

                    all.Add(row);
                }

                // metadataListId must be in Guid form. Anything else makes the Guid constructor
                // throw FormatException, which is logged and rethrown.
                this.csom.BulkInsertListItems(this.siteUrl, new Guid(metadataListId), all, updateExisting: updateExistingItems);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to update metadata list id {0}", metadataListId);
                throw;
            }
        }

        /// <summary>
        /// Gets the metadata items.
        /// </summary>
        /// <param name="metadataListId">The metadata list id.</param>
        /// <returns>List&lt;TeamMetadataEntry&gt;.</returns>
        public List<TeamMetadataEntry> GetMetadataItems(string metadataListId)
        {
            ThrowIf.Argument.IsEmpty(metadataListId, nameof(metadataListId));
            try
            {
                Logger.Trace("GetMetadataItems - metadataListId : {0}", metadataListId);
                // Passes fieldNames and TeamMetadataConstants.ID to ReadListItems and then maps
                // the result. Any failure, mapping included, is logged and rethrown.
                var metadataItems = this.csom.ReadListItems(this.siteUrl, new Guid(metadataListId), fieldNames, TeamMetadataConstants.ID);
                return this.MapListItemsToMetadataEntries(metadataItems);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to read metadata list lookup id {0}", metadataListId);
                throw;
            }
        }

        /// <summary>
        /// Gets the metadata identifier.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <returns>System.String.</returns>
        private string GetMetadataId(string title)
        {
            // Asks Graph for every list of the site and returns the Id of the first whose Name
            // equals the title, ignoring case under the invariant culture. Returns an empty string
            // when none match or when the call returns null.
            string listTitle = title;
            Logger.Trace("Getting metadata list id by list title : ", listTitle);
            var lists = this.graphServiceReader.GetSiteSharePointLists(this.siteId);
            var list = lists?.FirstOrDefault(l => string.Equals(l.Name, listTitle, StringComparison.InvariantCultureIgnoreCase));
            if (list != null)
            {
                string listUrl = list.WebUrl;
                Logger.Trace("Metadata list found :", listUrl);
                return list.Id;
            }

            return string.Empty;
        }

        /// <summary>
        /// Maps the list items to metadata entries.
        /// </summary>
        /// <param name="listItems">The list items.</param>
        /// <returns>List&lt;TeamMetadataEntry&gt;.</returns>
        public List<TeamMetadataEntry> MapListItemsToMetadataEntries(List<CustomListItem> listItems)
        {
            // Null or empty input gives an empty list. A field absent from an item leaves its
            // property at the default: null for the strings, and the enum's zero value for the
            // item type.
            TeamMetadataEntry tmd;
            List<TeamMetadataEntry> metadataItems = new List<TeamMetadataEntry>();
            if (listItems == null || !listItems.Any())
            {
                return metadataItems;
            }

            foreach (var item in listItems)
            {
                tmd = new TeamMetadataEntry
                {
                    ListItemId = item.Id,
                };

                object val;
                if (item.Fields.TryGetValue(TeamMetadataConstants.TeamMetadataSourceId, out val))
                {
                    // The casts expect string values; a field holding any other type makes the
                    // cast throw InvalidCastException.
                    tmd.TeamMetadataSourceId = (string)val;
                }

                object val2;
                if (item.Fields.TryGetValue(TeamMetadataConstants.TeamMetadataDestinationId, out val2))
                {
                    tmd.TeamMetadataDestinationId = (string)val2;
                }

                object val3;
                if (item.Fields.TryGetValue(TeamMetadataConstants.TeamMetadataItemType, out val3))
                {
                    string typeStr = (string)val3;
                    // Enum.Parse here is case-sensitive. It throws for a name that is not a
                    // TeamMetadataItemType member, and ArgumentNullException for a null value. The
                    // ToString form that UpdateMetadata writes parses back.
                    tmd.TeamMetadataItemType = (TeamMetadataItemType)Enum.Parse(typeof(TeamMetadataItemType), typeStr);
                }

                object val4;
                if (item.Fields.TryGetValue(TeamMetadataConstants.TeamMetadataAdditionalData, out val4))
                {
                    tmd.TeamMetadataAdditionalData = (string)val4;
                }

                metadataItems.Add(tmd);
            }

            return metadataItems;
        }

        /// <summary>
        /// Deletes the list through Graph using the cached siteId. metadataListIds is not changed,
        /// so a removed list's title stays cached and GetMetadataIdByListTitle still returns its
        /// id.
        /// </summary>
        public void RemoveList(string listId)
        {
            Logger.Trace("Deleting list {0}", listId);
            this.graphServiceReader.RemoveSiteSharePointList(this.siteId, listId);
        }
    }
}
