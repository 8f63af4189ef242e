/*
 * Has one operation, which clears the stored vault mappings for one domain.
 */
namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface ICentralisedObjectCacheRepository
    {
        void ClearVaultMappings(string domain);
    }
}
