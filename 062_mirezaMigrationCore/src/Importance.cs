/*
 * Declares two parallel four-level scales, Importance and Priority; None comes last in each, so
 * the default 0 is Low.
 */
namespace mireza.Migration.Core
{
    public enum Importance
    {
        Low,
        Normal,
        High,
        None
    }

    public enum Priority
    {
        Low,
        Normal,
        High,
        None
    }
}
