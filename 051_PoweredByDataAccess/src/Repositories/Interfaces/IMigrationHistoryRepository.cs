/*
 * Clears a domain's migration history; ids is optional and null by default.
 */
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface IMigrationHistoryRepository
    {
        void ClearHistory(string domain, List<string> ids = null);
    }
}
