/*
 * Reads and writes project rows, plus their license, size estimate and incomplete-data records, by
 * calling named stored procedures through Dapper. It gives the generic repository base its
 * procedure names, overrides insert and update so that only chosen fields are sent, and adds
 * lookups by customer, by domain and by page. Most methods open their own connection and dispose
 * of it on return. The overloads that take a connection and a transaction leave both to the
 * caller, so several writes can share one transaction. Paging runs inside the retry executer and
 * reads two result sets in a fixed order.
 */
using Dapper;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Paged;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using CommonIRetryExecuter = mireza.Common.IRetryExecuter;
using System.Linq;

namespace PoweredBy.DataAccess.Repositories
{
    public class ProjectRepository : Repository<ProjectEntry, Guid>, IProjectRepository
    {
        private const string SET_LICENSE_SP = "SetProjectLicense";

        private const string GET_LICENSE_SP = "GetProjectLicense";

        private const string GET_PROJECT_BY_DOMAIN_SP = "GetProjectByDomain";

        private const string SET_ESTIMATE_SP = "SetProjectSizeToEstimate";

        private const string GET_PROJECTS_WITH_CONFIGURATIONS_SP = "GetProjectsWithConfigurations";

        private const string GET_PAGED_PROJECT_SP = "GetPagedProjects";

        private const string GET_BY_DOMAIN_SP = "GetProjectByDomain";

        private const string UPDATE_INCOMPLETE_PROJECT_DATA = "UpdateIncompleteProjectData";

        /// <summary>
        /// The same "GetProjects" procedure serves as both the by-id lookup and the get-all lookup:
        /// the base GetById sends it an id parameter, while GetProjectsByCustomerId sends it
        /// customerId.
        /// </summary>
        public ProjectRepository(IConnectionFactory connectionFactory, CommonIRetryExecuter retryExecuter)
            : base(
                  connectionFactory,
                  retryExecuter,
                  "GetProjects",
                  "GetProjects",
                  "InsertProject",
                  "DeleteProject",
                  "UpdateProject")
        { }

        /// <summary>
        /// Unlike the base insert, this sends only the listed fields and keeps the Id the caller
        /// already set, because nothing is read back from the procedure into the entity.
        /// </summary>
        public override void Insert(ProjectEntry entity)
        {
            using IDbConnection connection = _connectionFactory.CreateConnection();
            connection.Open();
            connection.Execute(
                _insertSp,
                new
                {
                    entity.Id,
                    entity.CustomerId,
                    entity.Domain,
                    entity.CreatedOn,
                    entity.CreatedBy,
                    entity.IsArchived,
                    entity.HasFullDomainStats,
                },
                commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// The caller owns the connection and the transaction, so this method neither opens nor
        /// disposes of them, and it can be grouped with other writes such as SetLicense in a single
        /// commit.
        /// </summary>
        public void Insert(ProjectEntry entity, IDbConnection connection, IDbTransaction transaction)
        {
            connection.Execute(
                _insertSp,
                new
                {
                    entity.Id,
                    entity.CustomerId,
                    entity.Domain,
                    entity.CreatedOn,
                    entity.CreatedBy,
                    entity.IsArchived,
                    entity.HasFullDomainStats,
                },
                transaction,
                commandType: CommandType.StoredProcedure);
        }

        public override void Update(ProjectEntry entity)
        {
            using IDbConnection connection = _connectionFactory.CreateConnection();
            connection.Open();
            // Only the editable fields are passed, so CreatedOn, CreatedBy and HasFullDomainStats
            // are not sent, and any rows the procedure returns are not used.
            connection.Query<ProjectEntry>(
                _updateSp,
                new
                {
                    entity.Id,
                    entity.Domain,
                    entity.CustomerId,
                    entity.IsArchived,
                    entity.MarkedForDeletion,
                    entity.StoreHistoryInSqlite
                },
                commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Gets a collection of projects for a given customer.
        /// </summary>
        /// <param name="customerId">The customer id which owns the projects.</param>
        /// <returns>Collection of <see cref="ProjectEntry"/>.</returns>
        public IEnumerable<ProjectEntry> GetProjectsByCustomerId(Guid customerId)
        {
            using IDbConnection connection = _connectionFactory.CreateConnection();
            connection.Open();

            // Dapper buffers rows by default, so the list is complete before the using declaration
            // disposes of the connection.
            return connection.Query<ProjectEntry>(
                _getAllSp,
                new { customerId },
                commandType: CommandType.StoredProcedure);
        }

        public IEnumerable<ProjectEntry> GetProjectsByCustomerIdWithConfigurations(Guid customerId)
        {
            using IDbConnection connection = _connectionFactory.CreateConnection();
            connection.Open();

            return connection.Query<ProjectEntry>(
                GET_PROJECTS_WITH_CONFIGURATIONS_SP,
                new { customerId },
                commandType: CommandType.StoredProcedure);
        }

        public ProjectLicenseEntry GetLicense(Guid projectId)
        {
            return ExecuteQuerySingleInternal<ProjectLicenseEntry>(GET_LICENSE_SP, new { projectId });
        }

        public void SetLicense(ProjectLicenseEntry entry)
        {
            Execute(SET_LICENSE_SP, entry);
        }

        /// <summary>
        /// The whole entry is handed to Dapper as the parameter object, so each of its public
        /// properties becomes a procedure parameter, and the call joins the caller's transaction.
        /// </summary>
        public void SetLicense(ProjectLicenseEntry entry, IDbConnection connection, IDbTransaction transaction)
        {
            connection.Execute(
                SET_LICENSE_SP,
                entry,
                transaction,
                commandType: CommandType.StoredProcedure);
        }

        public ProjectEntry GetProjectByDomainName(string domainName)
        {
            // The anonymous member is renamed so that the procedure receives a parameter named
            // domain; the same procedure name also backs GetByDomain, through a different base
            // helper.
            return ExecuteQuerySingle(GET_PROJECT_BY_DOMAIN_SP, new { domain = domainName });
        }

        public void SetEstimate(Guid projectId, double sizeToEstimate)
        {
            Execute(SET_ESTIMATE_SP, new { projectId, sizeToEstimate });
        }

        public IPagedEntry<ProjectEntry> GetPaged(int pageNumber, int pageSize)
        {
            // The result is created outside the retried delegate, so each attempt overwrites Items
            // and TotalCount instead of keeping data from a failed attempt.
            var result = new ProjectPagedEntry();
            _retryExecuter.Execute(() =>
            {
                using IDbConnection connection = _connectionFactory.CreateConnection();
                OpenConnection(connection, GET_PAGED_PROJECT_SP);
                using var reader = connection.QueryMultiple(
                    GET_PAGED_PROJECT_SP,
                    new { pageNumber, pageSize },
                    commandType: CommandType.StoredProcedure);

                // The result sets must be read in the order the procedure returns them, with the
                // page's rows first and then the count; Single throws unless exactly one count row
                // comes back.
                result.Items = reader.Read<ProjectEntry>().ToList();
                result.TotalCount = reader.Read<int>().Single();
            }, "Get paged projects");

            return result;
        }

        public ProjectEntry GetByDomain(string domain)
        {
            return ExecuteQuerySingleInternal<ProjectEntry>(GET_BY_DOMAIN_SP, new { domain });
        }

        public void UpdateIncompleteProjectData(Guid projectId, string jsonData)
        {
            // jsonData is sent to the procedure as a plain string, and this method does not check
            // its format.
            Execute(UPDATE_INCOMPLETE_PROJECT_DATA, new { projectId, jsonData });
        }
    }
}
