/*
 * Stores and reads project rows, project licenses and size estimates in PostgreSQL by calling
 * named database functions through helpers inherited from RepositoryPostgre. Most methods wrap
 * their arguments in an anonymous object whose p_-prefixed property names become the function's
 * parameters, and a base helper runs the call. The overloads that take a connection and a
 * transaction build the call text themselves and run it on the caller's connection, so they can
 * join a larger unit of work. GetPaged opens its own connection, reads two cursors returned by the
 * paging function, and runs all of it as one lambda through the retry executer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Paged;
using PoweredBy.DataAccess.Repositories.Interfaces;
using Dapper;
using mireza.Common;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class ProjectRepositoryPostgre : RepositoryPostgre<ProjectEntry, Guid>, IProjectRepository
{
    private const string SET_LICENSE_SP = "SetProjectLicense";
    private const string GET_LICENSE_SP = "GetProjectLicense";
    private const string GET_PROJECT_BY_DOMAIN_SP = "GetProjectByDomain";
    private const string SET_ESTIMATE_SP = "SetProjectSizeToEstimate";
    private const string GET_PROJECTS_WITH_CONFIGURATIONS_SP = "GetProjectsWithConfigurations";
    private const string GET_PAGED_PROJECT_SP = "GetPagedProjects";
    /// <summary>
    /// Holds the same function name as GET_PROJECT_BY_DOMAIN_SP, so GetProjectByDomainName and
    /// GetByDomain make the same call with the same p_DomainName parameter.
    /// </summary>
    private const string GET_BY_DOMAIN_SP = "GetProjectByDomain";
    private const string UPDATE_INCOMPLETE_PROJECT_DATA = "UpdateIncompleteProjectData";
    
    /// <summary>
    /// "GetProjects" fills both the get-by-id and the get-all slots, so the inherited GetById and
    /// GetAll call the same function; GetById adds p_Id and GetAll adds nothing.
    /// </summary>
    public ProjectRepositoryPostgre(
        IConnectionFactory connectionFactory, 
        IRetryExecuter retryExecuter)
        : base(connectionFactory, retryExecuter, "GetProjects", "GetProjects", "InsertProject", "DeleteProject", "UpdateProject")
    {
    }

    /// <summary>
    /// Unlike the base Insert, which writes the scalar result into entity.Id, this override reads
    /// no result and sends entity.Id as p_Id, so the caller must set the Id before calling.
    /// </summary>
    public override void Insert(ProjectEntry entity)
    {
        ExecuteFunction(_insertSp, new
        {
            p_Id = entity.Id,
            p_CustomerId = entity.CustomerId,
            p_Domain = entity.Domain,
            p_CreatedOn = entity.CreatedOn,
            p_CreatedBy = entity.CreatedBy,
            p_IsArchived = entity.IsArchived,
            p_HasFullDomainStats = entity.HasFullDomainStats,
            p_IncompleteConnections = entity.IncompleteConnections,
            p_Data = entity.Data
        });
    }
    
    /// <summary>
    /// Takes the same parameters as Insert but runs on the caller's connection inside the caller's
    /// transaction, without _retryExecuter. Committing, rolling back and disposing stay with the
    /// caller.
    /// </summary>
    public void Insert(ProjectEntry entity, IDbConnection connection, IDbTransaction transaction)
    {
        var parameters = new
        {
            p_Id = entity.Id,
            p_CustomerId = entity.CustomerId,
            p_Domain = entity.Domain,
            p_CreatedOn = entity.CreatedOn,
            p_CreatedBy = entity.CreatedBy,
            p_IsArchived = entity.IsArchived,
            p_HasFullDomainStats = entity.HasFullDomainStats,
            p_IncompleteConnections = entity.IncompleteConnections,
            p_Data = entity.Data
        };
        
        // The same parameters object is used to build the call text and to supply the values, so
        // the placeholder names and the bound values always match.
        var query = QueryToExecuteFunction(_insertSp, parameters);
        
        connection.Execute(query, parameters, transaction);
    }

    /// <summary>
    /// Sends seven values. CreatedOn, CreatedBy, HasFullDomainStats and Data are not passed, so
    /// edits to those properties on the entity are not carried by this call.
    /// </summary>
    public override void Update(ProjectEntry entity)
    {
        ExecuteFunction(_updateSp, new
        {
            p_Id = entity.Id,
            p_CustomerID = entity.CustomerId,
            p_Domain = entity.Domain,
            p_IsArchived = entity.IsArchived,
            p_MarkedForDeletion = entity.MarkedForDeletion,
            p_IncompleteConnections = entity.IncompleteConnections,
            p_StoreHistoryInSqlite = entity.StoreHistoryInSqlite,
        });
    }

    public IEnumerable<ProjectEntry> GetProjectsByCustomerId(Guid customerId)
    {
        // C# cannot give an anonymous-type property an untyped null, so the (Guid?) cast is
        // needed. GetProjects then receives no project id, only the customer id.
        return GetList<ProjectEntry>(_getAllSp, new
        {
            p_ProjectID = (Guid?)null,
            p_CustomerID = customerId
        });
    }

    public IEnumerable<ProjectEntry> GetProjectsByCustomerIdWithConfigurations(Guid customerId)
    {
        return GetList<ProjectEntry>(GET_PROJECTS_WITH_CONFIGURATIONS_SP, new
        {
            p_CustomerID = customerId
        });
    }

    public ProjectLicenseEntry? GetLicense(Guid projectId)
    {
        return ExecuteSingleFunctionInternal<ProjectLicenseEntry>(GET_LICENSE_SP,
            new
            {
                p_ProjectId = projectId
            }
        );
    }

    public void SetLicense(ProjectLicenseEntry entry)
    {
        ExecuteFunction(SET_LICENSE_SP, new
            {
                p_ProjectId = entry.ProjectId,
                p_LicenseKey = entry.LicenseKey,
                p_UpdatedOn = entry.UpdatedOn,
                p_Data = entry.Data
            }
        );
    }
    
    /// <summary>
    /// This is the transactional form of SetLicense. It follows the same pattern as the
    /// transactional Insert: the caller's connection and transaction, and no retry.
    /// </summary>
    public void SetLicense(ProjectLicenseEntry entry, IDbConnection connection, IDbTransaction transaction)
    {
        var parameters = new
        {
            p_ProjectId = entry.ProjectId,
            p_LicenseKey = entry.LicenseKey,
            p_UpdatedOn = entry.UpdatedOn,
            p_Data = entry.Data
        };
        var query = QueryToExecuteFunction(SET_LICENSE_SP, parameters);
        connection.Execute(query, parameters, transaction);
    }

    public ProjectEntry? GetProjectByDomainName(string domainName)
    {
        return ExecuteSingleFunctionInternal<ProjectEntry>(GET_PROJECT_BY_DOMAIN_SP,
            new
            {
                p_DomainName = domainName
            }
        );
    }

    /// <summary>
    /// The project id is sent under the parameter name p_ResourceId.
    /// </summary>
    public void SetEstimate(Guid projectId, double sizeToEstimate)
    {
        ExecuteFunction(SET_ESTIMATE_SP,
            new
            {
                p_ResourceId = projectId,
                p_SizeToEstimate = sizeToEstimate
            }
        );
    }

    public IPagedEntry<ProjectEntry> GetPaged(int pageNumber, int pageSize)
    {
        // The result is created outside the lambda, so a rerun by the retry executer overwrites
        // Items and TotalCount on the same object.
        var result = new ProjectPagedEntry();
        var method = () =>
        {
            using var connection = _connectionFactory.CreateConnection();
            OpenConnection(connection, GET_PAGED_PROJECT_SP);
            // PostgreSQL closes the cursors named in ref1 and ref2 when their transaction ends.
            // The transaction keeps them open until both FETCH queries have run, and disposal ends
            // it afterwards.
            using var transaction = connection.BeginTransaction();
            var parameters = new DynamicParameters();
            parameters.Add("p_PageNumber", pageNumber, direction: ParameterDirection.Input);
            parameters.Add("p_PageSize", pageSize, direction: ParameterDirection.Input);
            // ref1 and ref2 are Output parameters that receive the names of the two cursors opened
            // by the function.
            parameters.Add("ref1", null, direction: ParameterDirection.Output);
            parameters.Add("ref2", null, direction: ParameterDirection.Output);

            // The double quotes stop PostgreSQL from folding the mixed-case function name to
            // lowercase.
            connection.Execute($"\"{GET_PAGED_PROJECT_SP}\"", parameters, commandType: CommandType.StoredProcedure);

            var cursor1Name = parameters.Get<string>("ref1");
            var cursor2Name = parameters.Get<string>("ref2");
            
            // The first cursor holds the page's project rows.
            result.Items = connection.Query<ProjectEntry>(BaseQueryRepositoryPostgre.FetchQuery(cursor1Name)).ToList();
            // The second cursor holds the total. If it returns no row, SingleOrDefault gives 0; if
            // it returns more than one row, SingleOrDefault throws.
            result.TotalCount = connection.Query<int>(BaseQueryRepositoryPostgre.FetchQuery(cursor2Name)).SingleOrDefault();
            return result;
        };

        // The error data describes this function call and is passed with the lambda to the retry
        // executer.
        var errorData = ExecuteLogInfo(GET_PAGED_PROJECT_SP);
        return _retryExecuter.Execute(method, errorData);
    }

    public ProjectEntry? GetByDomain(string domain)
    {
        return ExecuteSingleFunctionInternal<ProjectEntry>(GET_BY_DOMAIN_SP,
            new
            {
                p_DomainName = domain
            }
        );   
    }
    
    /// <summary>
    /// The JSON arrives as a ready-made string and is passed through unchanged as p_JsonData.
    /// </summary>
    public void UpdateIncompleteProjectData(Guid projectId, string jsonData)
    {
        ExecuteFunction(UPDATE_INCOMPLETE_PROJECT_DATA,
            new
            {
                p_ProjectId = projectId,
                p_JsonData = jsonData
            }
        );
    }
}
