/*
 * Files of platform connections, keyed by int and found by connection id and key; the size is a
 * nullable long.
 */
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IPlatformConnectionFileRepository : IRepository<PlatformConnectionFile, int>
{
    PlatformConnectionFile GetConnectionFileByConnectionId(int connectionId, string key);
    long? GetConnectionFileSize(int connectionId);
}
