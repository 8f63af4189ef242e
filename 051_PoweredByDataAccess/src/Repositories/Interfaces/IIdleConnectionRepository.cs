/*
 * One query that returns information about idle connections as a list.
 */
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface IIdleConnectionRepository
    {
        IList<IdleConnectionInfoEntry> GetIdleConnections();
    }
}
