/*
 * Information codes: None, or one of two Google Marketplace conditions.
 */
namespace PoweredBy.MigrationInterface.Models
{
    public enum InformationType
    {
        None = 0,
        GoogleMarketplaceNotInstalled = 1,
        GoogleMarketplaceRegrantPermission = 2
    }
}
