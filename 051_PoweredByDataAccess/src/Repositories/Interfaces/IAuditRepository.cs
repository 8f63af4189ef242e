/*
 * Inserts audit entries and returns an ActionResult<int>; also searches records by
 * AuditSearchParameters and fetches one entry by its integer id.
 */
using MelveVia.Grpc.Common.Models;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    using PoweredBy.DataAccess.Models;

    public interface IAuditRepository
    {
        ActionResult<int> Insert(AuditEntry audit);

        IEnumerable<AuditRecord> GetAuditData(AuditSearchParameters searchParameters);

        AuditEntry GetAuditEntry(int auditId);
    }
}
