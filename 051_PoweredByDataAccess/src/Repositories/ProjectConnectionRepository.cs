/*
 * Stores project connection entries through the generic base repository and adds several reads
 * keyed by customer or project id. Each added read wraps a Dapper call in the retry executer and
 * creates and opens a new connection inside the lambda, so each attempt has its own connection.
 * Each read returns a sequence that is buffered before the connection closes. An extra Insert
 * overload runs on a connection and transaction supplied by the caller, so it can be part of a
 * wider unit of work. Both domain lookups throw NotSupportedException on every call.
 */
using mireza.Common;
using Dapper;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;

namespace PoweredBy.DataAccess.Repositories
{
    public partial class ProjectConnectionRepository : Repository<ProjectConnectionEntry, int>, IProjectConnectionRepository
    {
        #region SP Name
        /// <summary>
        /// The insert, delete and update values match the strings given to the base constructor.
        /// Changing one without the other would make the two insert paths call different
        /// procedures.
        /// </summary>
        private const string SP_GET_PROJECTCONNECTION = "GetProjectConnections";
        private const string SP_INSERT_PROJECTCONNECTION = "InsertProjectConnection";
        private const string SP_DELETE_PROJECTCONNECTION = "DeleteProjectConnection";
        private const string SP_UPDATE_PROJECTCONNECTION = "UpdateProjectConnection";
        private const string SP_GET_PROJECTCONNECTIONSSUMMARY = "GetProjectConnectionSummaryList";
        private const string SP_GET_PROJECTCONNECTIONBATCHESOVERVIEW = "GetProjectConnectionBatchesOverview";
        private const string SP_GET_INCOMPLETE_PROJECTCONNECTIONSSUMMARY = "GetIncompleteProjectConnectionSummaryList";

        private const string SP_GET_PROJECTCONNECTIONS_BY_PROJECTID = "GetProjectConnectionsByProjectId";
        #endregion
        public ProjectConnectionRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter, "GetProjectConnections", "GetProjectConnections", "InsertProjectConnection", "DeleteProjectConnection", "UpdateProjectConnection") { }

        /// <summary>
        /// Returns the summary rows for one customer; a customer with no rows gives an empty
        /// sequence, not null.
        /// </summary>
        public IEnumerable<ProjectConnectionSummaryListEntry> GetProjectConnectionSummaryListByCustomerId(Guid customerId)
        {
            return _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, SP_GET_PROJECTCONNECTIONSSUMMARY);
                    return connection.Query<ProjectConnectionSummaryListEntry>(SP_GET_PROJECTCONNECTIONSSUMMARY,
                        new
                        {
                            customerId
                        },
                        commandType: CommandType.StoredProcedure);
                }
            },
                QueryLogInfo(SP_GET_PROJECTCONNECTIONSSUMMARY));
        }
        /// <summary>
        /// Has the same shape and parameter as the summary read above and differs only in the
        /// procedure. Which rows count as incomplete is decided inside the procedure, not here.
        /// </summary>
        public IEnumerable<ProjectConnectionSummaryListEntry> GetIncompleteProjectConnectionSummaryListByCustomerId(Guid customerId)
        {
            return _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, SP_GET_INCOMPLETE_PROJECTCONNECTIONSSUMMARY);
                    return connection.Query<ProjectConnectionSummaryListEntry>(SP_GET_INCOMPLETE_PROJECTCONNECTIONSSUMMARY,
                        new
                        {
                            customerId
                        },
                        commandType: CommandType.StoredProcedure);
                }
            },
                QueryLogInfo(SP_GET_INCOMPLETE_PROJECTCONNECTIONSSUMMARY));
        }

        /// <summary>
        /// Sends projectId and customerId as named parameters, so their order in the anonymous
        /// object does not matter to the procedure.
        /// </summary>
        public IEnumerable<ProjectConnectionBatchesOverviewEntry> GetProjectConnectionOverviewData(Guid projectId, Guid customerId)
        {
            return _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, SP_GET_PROJECTCONNECTIONBATCHESOVERVIEW);
                    return connection.Query<ProjectConnectionBatchesOverviewEntry>(SP_GET_PROJECTCONNECTIONBATCHESOVERVIEW,
                        new
                        {
                            projectId,
                            customerId
                        },
                        commandType: CommandType.StoredProcedure);
                }
            },
                QueryLogInfo(SP_GET_PROJECTCONNECTIONBATCHESOVERVIEW));
        }

        /// <summary>
        /// Maps rows to the same entry type the base repository uses, so the results match what the
        /// base reads return.
        /// </summary>
        public IEnumerable<ProjectConnectionEntry> GetProjectConnectionsByProjectId(Guid projectId)
        {
            return _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, SP_GET_PROJECTCONNECTIONS_BY_PROJECTID);
                    return connection.Query<ProjectConnectionEntry>(SP_GET_PROJECTCONNECTIONS_BY_PROJECTID,
                        new
                        {
                            projectId,
                        },
                        commandType: CommandType.StoredProcedure);
                }
            },
                QueryLogInfo(SP_GET_PROJECTCONNECTIONS_BY_PROJECTID));
        }

        /// <summary>
        /// Opens, retries and disposes nothing: the caller owns the connection and transaction and
        /// must commit or roll back. Only Id, ProjectId, the two connection ids, CreatedBy and
        /// CreatedOn are sent, so other fields of the entry are not stored by this call.
        /// </summary>
        public void Insert(ProjectConnectionEntry entity, IDbConnection connection, IDbTransaction transaction)
        {
            connection.Execute(_insertSp,
                         new
                         {
                             entity.Id,
                             entity.ProjectId,
                             entity.SourceConnectionId,
                             entity.DestinationConnectionId,
                             entity.CreatedBy,
                             entity.CreatedOn
                         },
                     transaction,
                     commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Throws NotSupportedException on every call, whatever the project id.
        /// </summary>
        public string GetProjectDomainFromDestConnection(Guid projectId)
        {
            throw new NotSupportedException("Not supported for MSSQL Server");
        }

        /// <summary>
        /// Also throws NotSupportedException on every call, whatever the domain.
        /// </summary>
        public ProjectEntry GetProjectByDomain(string domain)
        {
            throw new NotSupportedException("Not supported for MSSQL Server");
        }
    }
}
