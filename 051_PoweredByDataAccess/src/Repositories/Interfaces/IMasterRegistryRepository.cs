/*
 * Get takes no key and returns one entry, which Update or InsertOrUpdate writes back.
 */
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IMasterRegistryRepository
{
    MasterRegistryEntry Get();
    void Update(MasterRegistryEntry entity);
    void InsertOrUpdate(MasterRegistryEntry entity);
}
