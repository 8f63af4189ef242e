using mireza.Common;
using PoweredBy.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PoweredBy.DataAccess.Repositories
{
    public partial class ProjectConnectionRepository
    {
        private const string SP_GET_INCOMPLETED_PROJECTCONNECTIONS = "GetIncompleteProjectConnections";

        public IncompleteProjectConnectionsEntry GetIncompleteProjectConnections(Guid projectId)
        {
            return ExecuteQuerySingleInternal<IncompleteProjectConnectionsEntry>(SP_GET_INCOMPLETED_PROJECTCONNECTIONS, new
            {
                ProjectId = projectId
            });
        }

        /// <summary>
        /// One summary per project, ordered by project name, with its source/destination
        /// connection pairs. A project appears when it is archived, has incomplete connections or
        /// has a destination connection.
        /// </summary>
        public IEnumerable<ProjectConnectionSummaryEntry> GetProjectConnectionSummaries(Guid customerId, bool? isIncomplete = null, bool? isArchived = null)
        {
            IList<ProjectConnectionSummaryEntryRaw> rawList = GetList<ProjectConnectionSummaryEntryRaw>(SP_GET_PROJECTCONNECTIONSSUMMARY, new
            {
                CustomerId = customerId,
                IsIncomplete = isIncomplete,
                IsArchived = isArchived
            }).ToList();

            var summaries = new Dictionary<Guid, ProjectConnectionSummaryEntry>();

            foreach (ProjectConnectionSummaryEntryRaw summary in rawList)
            {
                if (!(summary.IsArchived || summary.IncompleteConnections || summary.DestinationConnectionId != null))
                {
                    continue;
                }

                if (!summaries.TryGetValue(summary.ProjectId, out var projectSummary))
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

                    summaries.Add(projectSummary.ProjectId, projectSummary);
                }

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

                if (source != null || destination != null)
                {
                    projectSummary.Connections.Add(new ConnectionPair
                    {
                        SourceConnection = source,
                        DestinationConnection = destination
                    });
                }
            }

            return summaries.Values.OrderBy(item => item.ProjectName).ToList();
        }
    }
}
