/*
 * Projects keyed by Guid: lookups by customer (with or without configurations) and by domain,
 * licences, estimates, paging, and incomplete project data passed as JSON text.
 */
using System.Data;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Paged;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IProjectRepository : IRepository<ProjectEntry, Guid>
{
    IEnumerable<ProjectEntry> GetProjectsByCustomerId(Guid customerId);
    IEnumerable<ProjectEntry> GetProjectsByCustomerIdWithConfigurations(Guid customerId);
    ProjectLicenseEntry GetLicense(Guid projectId);
    void SetLicense(ProjectLicenseEntry entry);
    /// <summary>
    /// This overload and the Insert that takes a connection and transaction let licence and project
    /// writes join the same transaction owned by the caller.
    /// </summary>
    void SetLicense(ProjectLicenseEntry entry, IDbConnection connection, IDbTransaction transaction);
    ProjectEntry GetProjectByDomainName(string domainName);
    void SetEstimate(Guid projectId, double sizeToEstimate);
    IPagedEntry<ProjectEntry> GetPaged(int pageNumber, int pageSize);
    void Insert(ProjectEntry entity, IDbConnection connection, IDbTransaction transaction);
    ProjectEntry GetByDomain(string domain);
    void UpdateIncompleteProjectData(Guid projectId, string jsonData);
}
