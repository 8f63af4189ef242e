/*
 * Declares a pluggable way to save one ItemResult through a given IDbAccess, with a flag telling
 * whether the item succeeded.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public interface IItemResultSaveStrategy
    {
        bool Save(IDbAccess dbAccess, ItemResult result, bool isSuccess);
    }
}
