/*
 * Has one operation, which clears a domain's Microsoft Graph cache.
 */
namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IMicrosoftGraphCacheRepository
{
    void ClearCache(string domain);
}
