/*
 * Declares int-keyed storage of platform connection files, with a lookup that needs both a
 * connection id and a string key.
 */
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories
{
    public interface IPlatformConnectionFileRepository : IRepository<PlatformConnectionFile, int>
    {
        PlatformConnectionFile GetConnectionFileByConnectionId(int connectionId, string key);
    }
}
