/*
 * Item categories that a readiness finding can refer to; User is the zero default value.
 */
namespace mireza.Migration.Google.DriveReadiness
{
    public enum DriveReadinessItemType
    {
        User,
        Group,
        GroupMember,
        Domain
    }
}
