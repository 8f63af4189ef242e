/*
 * Clears a domain's cache, or, as a separate call, its drive mappings.
 */
namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IGoogleCacheRepository
{
    void ClearCache(string domain);
    void ClearDriveMappings(string domain);
}
