/*
 * Whether an instance was changed or removed; Modified is the default value, 0.
 */
namespace mireza.Migration.Core
{
    public enum ModifiedInstanceType
	{
        Modified,
        Deleted,
    }
}
