/*
 * Lists two kinds of changed instance; Modified is the default 0.
 */
namespace mireza.Migration.Core
{
    public enum ModifiedInstanceType
    {
        Modified,
        Deleted
    }
}
