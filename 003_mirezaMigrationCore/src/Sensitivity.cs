/*
 * Item sensitivity; None comes last at 4, so the default is Normal.
 */
namespace mireza.Migration.Core
{
    public enum Sensitivity
    {
        Normal,
        Personal,
        Private,
        Confidential,
        None,
    }
}
