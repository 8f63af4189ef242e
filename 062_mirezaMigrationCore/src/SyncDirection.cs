/*
 * Lists the two sync directions; Push is the default 0.
 */
namespace mireza.Migration.Core
{
    public enum SyncDirection
    {
        Push,
        Pull
    }
}
