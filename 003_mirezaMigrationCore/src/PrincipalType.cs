/*
 * Whether a principal is a user (0) or a group (1).
 */
namespace mireza.Migration.Core
{
    public enum PrincipalType
    {
        User,
        Group
    }
}
