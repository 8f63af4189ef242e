/*
 * Carries one row of a team metadata list between TeamMetadataManager and its callers.
 */
namespace mireza.Migration.SharePoint.O365Group.TeamsMetadata
{
    /// <summary>
    /// Data transfer object for the team's metadata
    /// </summary>
    public class TeamMetadataEntry
    {
        public TeamMetadataEntry()
        {
        }
        /// <summary>
        /// UpdateMetadata sends this as the ID column only when it is above zero.
        /// MapListItemsToMetadataEntries fills it from the list item.
        /// </summary>
        public int ListItemId { get; set; }
        public string TeamMetadataSourceId { get; set; }
        public string TeamMetadataDestinationId { get; set; }
        public TeamMetadataItemType TeamMetadataItemType { get; set; }
        public string TeamMetadataAdditionalData { get; set; }
    }
}
