using mireza.Migration.Core;
using mireza.Migration.SharePoint.O365Group.TeamsMetadata;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.O365Group.Interfaces
{
    /// <summary>
    /// Keeps metadata in a list located by its title.
    /// </summary>
    public interface ITeamMetadataManager
    {
        string GetMetadataIdByListTitle(string listTitle);

        /// <summary>
        /// Sets the up meta data
        /// </summary>
        void SetUpMetadata(string metadataListTitle);

        /// <summary>
        /// Updates the meta data entry
        /// </summary>
        /// <param name="metadataListId">The meta data list id</param>
        /// <param name="metadata">The list of meta data entries</param>
        void UpdateMetadata(string metadataListId, List<TeamMetadataEntry> metadata, bool updateExistingItems = false);

        /// <summary>
        /// Returns the entries stored in the list with the given id.
        /// </summary>
        List<TeamMetadataEntry> GetMetadataItems(string metadataListId);

        /// <summary>
        /// Maps raw list items to entries.
        /// </summary>
        List<TeamMetadataEntry> MapListItemsToMetadataEntries(List<CustomListItem> listItems);

        /// <summary>
        /// Deletes the metadata list
        /// </summary>
        /// <param name="listId">The metadata list Id</param>
        void RemoveList(string listId);
    }
}
