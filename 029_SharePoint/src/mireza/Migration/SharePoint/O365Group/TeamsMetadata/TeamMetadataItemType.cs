/*
 * Kinds of team items, with implicit values 0 to 5 in declaration order.
 */
namespace mireza.Migration.SharePoint.O365Group.TeamsMetadata
{
    public enum TeamMetadataItemType
    {
        Tab,
        Plan,
        Bucket,
        Task,
        Message,
        Team
    }
}
