/*
 * Two sort orders; ASCENDING is 0 and therefore the default value.
 */
namespace PoweredBy.DataAccess.Models
{
    public enum SortingDirection
    {
        ASCENDING,
        DESCENDING
    }
}
