/*
 * Lists sensitivity levels with explicit values 0 to 4; None is 4, so the default 0 is Normal.
 */
namespace mireza.Migration.Core
{
    public enum Sensitivity
    {
        Normal = 0,
        Personal = 1,
        Private = 2,
        Confidential = 3,
        None = 4
    }
}
