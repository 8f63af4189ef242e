/*
 * Declares an empty static class with no members.
 */
namespace mireza.Migration.Core.Windows
{
    public static class NetApi32
    {
    }
}
