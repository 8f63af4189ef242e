/*
 * Item categories, with All listed beside the Known and Unknown kinds.
 */
namespace CloudConfig.Common.Models
{
    public enum CloudConfigItemType
    {
        All,
        Known,
        Unknown
    }
}
