/*
 * Clears cached data for a whole domain, or for one user within it.
 */
namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IDropboxCacheRepository
{
    void ClearCache(string domain);
    void ClearCache(string domain, string userId);
}
