/*
 * Migration target kind: user (0) or resource (1).
 */
namespace mireza.Migration.Core
{
    public enum ResourceMigrationType
    {
        User,
        Resource,
    }
}
