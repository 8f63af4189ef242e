/*
 * Declares Guid-keyed storage of projects, with lookups by customer and by domain, license reads
 * and writes, estimate and incomplete-data updates, and paging.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Paged;

namespace PoweredBy.DataAccess.Repositories {
    public interface IProjectRepository : IRepository<ProjectEntry, Guid> {
        IEnumerable<ProjectEntry> GetProjectsByCustomerId(Guid customerId);
        IEnumerable<ProjectEntry> GetProjectsByCustomerIdWithConfigurations(Guid customerId);
        ProjectLicenseEntry GetLicense(Guid projectId);
        void SetLicense(ProjectLicenseEntry entry);
        /// <summary>
        /// SetLicense and Insert each have an overload that takes an IDbConnection and an
        /// IDbTransaction, so a caller can write both within one transaction it controls.
        /// </summary>
        void SetLicense(ProjectLicenseEntry entry, IDbConnection connection, IDbTransaction transaction);
        ProjectEntry GetProjectByDomainName(string domainName);
        
        void SetEstimate(Guid projectId, double sizeToEstimate);
        IPagedEntry<ProjectEntry> GetPaged(int pageNumber, int pageSize);
        void Insert(ProjectEntry entity, IDbConnection connection, IDbTransaction transaction);
        ProjectEntry GetByDomain(string domain);

        void UpdateIncompleteProjectData(Guid projectId, string jsonData);
    }
}
