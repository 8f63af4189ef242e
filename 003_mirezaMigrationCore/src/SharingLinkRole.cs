/*
 * The roles start at 1, so the default value 0 matches no member.
 */
namespace mireza.Migration.Core
{
    public enum SharingLinkRole
    {
        View = 1,
        Edit = 2
    }
}
