/*
 * Item priority; None comes last at 3, so default(Priority) is Low.
 */
namespace mireza.Migration.Core
{
    public enum Priority
    {
        Low,
        Normal,
        High,
        None,
    }
}
