/*
 * Lists two migration targets; User is the default 0.
 */
namespace mireza.Migration.Core
{
    public enum ResourceMigrationType
    {
        User,
        Resource
    }
}
