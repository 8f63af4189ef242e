/*
 * Lists principal kinds; User is the default 0.
 */
namespace mireza.Migration.Core
{
    public enum PrincipalType
    {
        User,
        Group
    }
}
