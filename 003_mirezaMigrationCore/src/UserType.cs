/*
 * Kinds of account and container, numbered 0 to 9 in declaration order.
 */
namespace mireza.Migration.Core
{
    public enum UserType
    {
        User,
        Resource,
        DistributionList,
        ExternalEntity,
        Group,
        PublicFolder,
        TeamSite,
        TeamDrive,
        UnifiedGroup,
        MicrosoftTeam
    }
}
