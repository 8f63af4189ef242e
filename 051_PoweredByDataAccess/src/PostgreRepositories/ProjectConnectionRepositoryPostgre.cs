/*
 * Reads and writes project connections, each linking a project to a source and a destination
 * platform connection, through named PostgreSQL functions. Two summary methods share one stored
 * function and shape its flat rows in different ways. GetProjectConnectionSummaries groups the
 * rows into one entry per project with a list of connection pairs, and checks that every present
 * connection has its details. GetProjectConnectionSummaryList keeps one entry per row and turns
 * missing ids into 0. Insert has a second form that runs on a caller's connection and transaction
 * instead of the base helpers.
 */
using mireza.Common;
using mireza.Migration.Core;
using Dapper;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    /// <summary>
    /// Provides access to a database repository for managing project connections.
    /// This implementation retrieves, filters, and augments project connection summaries
    /// based on the provided customer ID and optional archive/incomplete connection filters.
    /// </summary>
    public class ProjectConnectionRepositoryPostgre : RepositoryPostgre<ProjectConnectionEntry, int>, IProjectConnectionRepository
    {
        private const string SP_GET_PROJECTCONNECTION = "GetProjectConnections";
        private const string SP_INSERT_PROJECTCONNECTION = "InsertProjectConnection";
        private const string SP_DELETE_PROJECTCONNECTION = "DeleteProjectConnection";
        private const string SP_UPDATE_PROJECTCONNECTION = "UpdateProjectConnection";

        /// <summary>
        /// Shared by GetProjectConnectionSummaries and GetProjectConnectionSummaryList, which read
        /// its rows into different types.
        /// </summary>
        private const string SP_GET_PROJECTCONNECTIONSSUMMARY = "GetProjectConnectionSummaryList";

        private const string SP_GET_PROJECTCONNECTIONBATCHESOVERVIEW = "GetProjectConnectionBatchesOverview";
        private const string SP_GET_PROJECTCONNECTIONS_BY_PROJECTID = "GetProjectConnectionsByProjectId";
        private const string SP_GET_PROJECT_DOMAIN_NAME = "GetProjectDomainName";
        private const string SP_GET_PROJECT_BY_DOMAIN = "GetProjectByDestConnectionDomain";
        private const string SP_GET_INCOMPLETED_PROJECTCONNECTIONS = "GetIncompleteProjectConnections";

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectConnectionRepositoryPostgre"/> class.
        /// </summary>
        /// <param name="connectionFactory">Connection factory used to create database connections.</param>
        public ProjectConnectionRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter, "GetProjectConnections", "GetProjectConnections", "InsertProjectConnection", "DeleteProjectConnection", "UpdateProjectConnection") { }

        /// <summary>
        /// Each raw row stands for one project connection, and rows are grouped by ProjectId. Both
        /// filters reach the function as nullable parameters, so null is sent as null, not left
        /// out.
        /// </summary>
        public IEnumerable<ProjectConnectionSummaryEntry> GetProjectConnectionSummaries(Guid customerId, bool? isIncomplete = null, bool? isArchived = null)
        {
            IList<ProjectConnectionSummaryEntryRaw> rawList = GetList<ProjectConnectionSummaryEntryRaw>(SP_GET_PROJECTCONNECTIONSSUMMARY, new
            {
                CustomerId = customerId,
                IsIncomplete = isIncomplete,
                IsArchived = isArchived
            }).ToList();

            var projectConnectionSummaryiesDictionary = new Dictionary<Guid, ProjectConnectionSummaryEntry>();

            foreach (ProjectConnectionSummaryEntryRaw summary in rawList)
            {
                // A row is kept only if its project is archived, has incomplete connections, or
                // the row has a destination. Example: project A, neither archived nor incomplete,
                // has rows (source 1, destination 2) and (source 3, no destination). It ends up
                // with one pair, 1 to 2, because the second row is skipped.
                if (summary.IsArchived || summary.IncompleteConnections || summary.DestinationConnectionId != null)
                {
                    // The first kept row of a project fixes its name, date, IsArchived and
                    // IncompleteConnections. Later rows of the same project only add pairs.
                    if (!projectConnectionSummaryiesDictionary.TryGetValue(summary.ProjectId, out var projectSummary))
                    {
                        projectSummary = new ProjectConnectionSummaryEntry
                        {
                            ProjectId = summary.ProjectId,
                            ProjectName = summary.ProjectName,
                            CustomerId = summary.CustomerId,
                            CreatedOn = summary.CreatedOn,
                            IsArchived = summary.IsArchived,
                            IncompleteConnections = summary.IncompleteConnections,
                            Connections = new List<ConnectionPair>()
                        };

                        projectConnectionSummaryiesDictionary.Add(projectSummary.ProjectId, projectSummary);
                    }

                    // A present id requires all of its details. If the name, domain, platform id
                    // or test status is null, DatabaseException is thrown and the whole call fails
                    // rather than skipping the row.
                    var source = summary.SourceConnectionId == null ? null : new ConnectionSummaryEntry
                    {
                        Id = (int)summary.SourceConnectionId,
                        Name = summary.SourceConnectionName ?? throw new DatabaseException("Expected non-null value for SourceConnectionName due to non-null SourceConnectionId"),
                        Domain = summary.SourceConnectionDomain ?? throw new DatabaseException("Expected non-null value for SourceConnectionDomain due to non-null SourceConnectionId"),
                        PlatformId = summary.SourceConnectionPlatformId ?? throw new DatabaseException("Expected non-null value for SourceConnectionPlatformId due to non-null SourceConnectionId"),
                        TestStatus = summary.SourceTestStatus ?? throw new DatabaseException("Expected non-null value for SourceTestStatus due to non-null SourceConnectionId")
                    };
                    var destination = summary.DestinationConnectionId == null ? null : new ConnectionSummaryEntry
                    {
                        Id = (int)summary.DestinationConnectionId,
                        Name = summary.DestinationConnectionName ?? throw new DatabaseException("Expected non-null value for DestinationConnectionName due to non-null DestinationConnectionId"),
                        Domain = summary.DestinationConnectionDomain ?? throw new DatabaseException("Expected non-null value for DestinationConnectionDomain due to non-null DestinationConnectionId"),
                        PlatformId = summary.DestinationConnectionPlatformId ?? throw new DatabaseException("Expected non-null value for DestinationConnectionPlatformId due to non-null DestinationConnectionId"),
                        TestStatus = summary.DestinationTestStatus ?? throw new DatabaseException("Expected non-null value for DestinationTestStatus due to non-null DestinationConnectionId")
                    };

                    // A kept row with neither side still creates the project entry, but its
                    // Connections list stays empty.
                    if (source != null || destination != null)
                    {
                        projectSummary.Connections.Add(new ConnectionPair
                        {
                            SourceConnection = source,
                            DestinationConnection = destination
                        });
                    }
                }
            }

            // Orders by ProjectName only, with the default string comparer, so the dictionary's
            // insertion order does not matter.
            return projectConnectionSummaryiesDictionary.Values.ToList().OrderBy(item => item.ProjectName);
        }

        public IEnumerable<ProjectConnectionSummaryListEntry> GetProjectConnectionSummaryListByCustomerId(Guid customerId)
        {
            // Passes null for isIncomplete, while the Incomplete variant below passes true. Both
            // send IsArchived as null.
            return GetProjectConnectionSummaryList(customerId, null);
        }

        public IEnumerable<ProjectConnectionSummaryListEntry> GetIncompleteProjectConnectionSummaryListByCustomerId(Guid customerId)
        {
            return GetProjectConnectionSummaryList(customerId, true);
        }

        /// <summary>
        /// One entry per project connection of the customer's projects (projects without any
        /// connection give none); a missing source or destination has id 0.
        /// </summary>
        private IEnumerable<ProjectConnectionSummaryListEntry> GetProjectConnectionSummaryList(Guid customerId, bool? isIncomplete)
        {
            // Reads the same function as GetProjectConnectionSummaries into a different row type.
            // Names and domains stay null when absent. Example: a row with Id 5, source 3 and no
            // destination gives DestinationConnectionId 0, DestinationConnectionPlatformId 0 and
            // DestinationConnectionName null. ToList runs the query and the mapping before the
            // method returns.
            return GetList<ProjectConnectionSummaryListRow>(SP_GET_PROJECTCONNECTIONSSUMMARY, new
                {
                    CustomerId = customerId,
                    IsIncomplete = isIncomplete,
                    IsArchived = (bool?)null
                })
                .Where(row => row.Id != null)
                .Select(row => new ProjectConnectionSummaryListEntry
                {
                    Id = row.Id.Value,
                    ProjectId = row.ProjectId,
                    ProjectName = row.ProjectName,
                    CustomerId = row.CustomerId,
                    CreatedOn = row.CreatedOn,
                    Data = row.Data,
                    SourceConnectionId = row.SourceConnectionId ?? 0,
                    SourceConnectionName = row.SourceConnectionName,
                    SourceConnectionDomain = row.SourceConnectionDomain,
                    SourceConnectionPlatformId = row.SourceConnectionPlatformId ?? 0,
                    DestinationConnectionId = row.DestinationConnectionId ?? 0,
                    DestinationConnectionName = row.DestinationConnectionName,
                    DestinationConnectionDomain = row.DestinationConnectionDomain,
                    DestinationConnectionPlatformId = row.DestinationConnectionPlatformId ?? 0
                })
                .ToList();
        }

        /// <summary>A row of GetProjectConnectionSummaryList, where a project without connections has nulls.</summary>
        private sealed class ProjectConnectionSummaryListRow
        {
            /// <summary>
            /// A null Id marks a project row without a connection, and those rows are filtered out
            /// above.
            /// </summary>
            public int? Id { get; set; }
            public Guid ProjectId { get; set; }
            public Guid CustomerId { get; set; }
            public string ProjectName { get; set; }
            public DateTime CreatedOn { get; set; }
            public string Data { get; set; }
            public int? SourceConnectionId { get; set; }
            public string SourceConnectionName { get; set; }
            public string SourceConnectionDomain { get; set; }
            public int? SourceConnectionPlatformId { get; set; }
            public int? DestinationConnectionId { get; set; }
            public string DestinationConnectionName { get; set; }
            public string DestinationConnectionDomain { get; set; }
            public int? DestinationConnectionPlatformId { get; set; }
        }

        public IEnumerable<ProjectConnectionBatchesOverviewEntry> GetProjectConnectionOverviewData(Guid projectId, Guid customerId)
        {
            // Sends both the project id and the customer id to the overview function and returns
            // its rows as mapped.
            return GetList<ProjectConnectionBatchesOverviewEntry>(SP_GET_PROJECTCONNECTIONBATCHESOVERVIEW, new
            {
                ProjectId = projectId,
                CustomerId = customerId
            });
        }

        public IEnumerable<ProjectConnectionEntry> GetProjectConnectionsByProjectId(Guid projectId)
        {
            return GetList<ProjectConnectionEntry>(SP_GET_PROJECTCONNECTIONS_BY_PROJECTID, new
            {
                ProjectId = projectId
            });
        }

        /// <summary>
        /// Runs on the caller's connection inside the caller's transaction, so opening, committing
        /// and rolling back belong to the caller. It calls Dapper directly, not the retry executer.
        /// The query text and the parameters are built from anonymous objects with the same
        /// members, and they must stay in step. The new id is not set on the entity.
        /// </summary>
        public void Insert(ProjectConnectionEntry entity, IDbConnection connection, IDbTransaction transaction)
        {
            string query = BaseQueryRepositoryPostgre.QueryToExecuteFunction(_insertSp, new
            {
                entity.ProjectId,
                entity.SourceConnectionId,
                entity.DestinationConnectionId,
                entity.CreatedBy,
                entity.CreatedOn
            });

            connection.Execute(query, new
            {
                entity.ProjectId,
                entity.SourceConnectionId,
                entity.DestinationConnectionId,
                entity.CreatedBy,
                entity.CreatedOn
            }, transaction);
        }

        /// <summary>
        /// Uses the same parameters as the transactional overload but runs through the base
        /// ExecuteFunction helper. The new id is not read back onto the entity.
        /// </summary>
        public override void Insert(ProjectConnectionEntry entity)
        {
            ExecuteFunction(_insertSp, new
            {
                entity.ProjectId,
                entity.SourceConnectionId,
                entity.DestinationConnectionId,
                entity.CreatedBy,
                entity.CreatedOn
            });
        }

        /// <summary>
        /// Sends every field, CreatedBy and CreatedOn included, so callers must pass the values
        /// they want kept.
        /// </summary>
        public override void Update(ProjectConnectionEntry entity)
        {
            ExecuteFunction(_updateSp, new
            {
                entity.Id,
                entity.ProjectId,
                entity.SourceConnectionId,
                entity.DestinationConnectionId,
                entity.CreatedBy,
                entity.CreatedOn
            });
        }

        public string GetProjectDomainFromDestConnection(Guid projectId)
        {
            // Returns the scalar string from GetProjectDomainName for the project.
            return ExecuteScalarFunctionInternal<string>(SP_GET_PROJECT_DOMAIN_NAME,
            new
            {
                ProjectId = projectId
            });
        }

        public ProjectEntry GetProjectByDomain(string domain)
        {
            // Passes the domain string unchanged to GetProjectByDestConnectionDomain and maps a
            // single row to ProjectEntry.
            return ExecuteSingleFunctionInternal<ProjectEntry>(SP_GET_PROJECT_BY_DOMAIN,
            new
            {
                Domain = domain
            });
        }

        public IncompleteProjectConnectionsEntry GetIncompleteProjectConnections(Guid projectId)
        {
            // Maps a single row from GetIncompleteProjectConnections for the project to
            // IncompleteProjectConnectionsEntry.
            return ExecuteSingleFunctionInternal<IncompleteProjectConnectionsEntry>(SP_GET_INCOMPLETED_PROJECTCONNECTIONS, new
            {
                ProjectId = projectId
            });
        }
    }
}
