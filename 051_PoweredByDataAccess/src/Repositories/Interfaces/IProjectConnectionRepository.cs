/*
 * Project connections keyed by int: summaries per customer that can be narrowed by incomplete and
 * archived flags, overview data, lookups by project or domain, and an insert that joins the
 * caller's transaction.
 */
using System.Data;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IProjectConnectionRepository : IRepository<ProjectConnectionEntry, int>
{
    /// <summary>
    /// isIncomplete and isArchived are nullable and null by default.
    /// </summary>
    IEnumerable<ProjectConnectionSummaryEntry> GetProjectConnectionSummaries(Guid customerId, bool? isIncomplete = null, bool? isArchived = null);
    /// <summary>
    /// The caller supplies and owns both the connection and the transaction.
    /// </summary>
    void Insert(ProjectConnectionEntry entity, IDbConnection connection, IDbTransaction transaction);
    IEnumerable<ProjectConnectionBatchesOverviewEntry> GetProjectConnectionOverviewData(Guid projectId, Guid customerId);
    IEnumerable<ProjectConnectionEntry> GetProjectConnectionsByProjectId(Guid projectId);
    /// <summary>
    /// This and GetProjectByDomain link a project and a domain both ways: from a project to its
    /// destination connection's domain, and from a domain back to a project.
    /// </summary>
    string GetProjectDomainFromDestConnection(Guid projectId);
    ProjectEntry GetProjectByDomain(string domain);
    IncompleteProjectConnectionsEntry GetIncompleteProjectConnections(Guid projectId);
    /// <summary>The customer's project connections, one entry each, with both connections' details.</summary>
    IEnumerable<ProjectConnectionSummaryListEntry> GetProjectConnectionSummaryListByCustomerId(Guid customerId);
    /// <summary>As GetProjectConnectionSummaryListByCustomerId, for the projects whose connections are incomplete.</summary>
    IEnumerable<ProjectConnectionSummaryListEntry> GetIncompleteProjectConnectionSummaryListByCustomerId(Guid customerId);
}
