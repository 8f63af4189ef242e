/*
 * Numbering starts at 1, so default(Theme), which is 0, matches neither named theme.
 */
namespace PoweredBy.Web.Common
{
    public enum Theme
    {
        Microsoft = 1, Google = 2
    }
}
