/*
 * Readiness item kinds: user, group, group member and domain, in steps of ten.
 */
namespace mireza.Common.MigrationReadiness
{
    public enum ReadinessItemType
    {
        User = 0,
        Group = 10,
        GroupMember = 20,
        Domain = 30
    }
}
