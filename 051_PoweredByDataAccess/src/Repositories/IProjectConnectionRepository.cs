/*
 * Declares int-keyed storage of project connections, with summary lists per customer, overview
 * data per project and customer, and lookup by project.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories {
    public interface IProjectConnectionRepository : IRepository<ProjectConnectionEntry, int> {
        IEnumerable<ProjectConnectionSummaryListEntry> GetProjectConnectionSummaryListByCustomerId(Guid customerId);
        IEnumerable<ProjectConnectionSummaryListEntry> GetIncompleteProjectConnectionSummaryListByCustomerId(Guid customerId);
        /// <summary>
        /// This Insert overload takes a connection and a transaction, so the row can be written
        /// within a transaction the caller opened.
        /// </summary>
        void Insert(ProjectConnectionEntry entity, IDbConnection connection, IDbTransaction transaction);
        IEnumerable<ProjectConnectionBatchesOverviewEntry> GetProjectConnectionOverviewData(Guid projectId, Guid customerId);
        IEnumerable<ProjectConnectionEntry> GetProjectConnectionsByProjectId(Guid projectId);
    }
}
