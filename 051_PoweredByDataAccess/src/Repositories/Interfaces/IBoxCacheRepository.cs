/*
 * Has one operation, which clears the cache kept for a given domain.
 */
namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IBoxCacheRepository
{
    void ClearCache(string domain);
}
