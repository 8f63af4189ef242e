using Dapper;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PoweredBy.DataAccess.Repositories
{
    /// <summary>
    /// Filtered and paged reads of a configuration's migration items in SQL Server form (same
    /// results as the PostgreSQL repository).
    /// </summary>
    public partial class MigrationItemRepository
    {
        private const string GET_CONFIGURATION_MIGRATION_ITEM_REFS_BY_IDS = "GetConfigurationMigrationItemRefsByIds";

        /// <summary>
        /// Sorted by the filter's column (a MigrationItem property) or by ImportName, with Id as
        /// tiebreaker; PageStart and PageLength page the rows.
        /// </summary>
        public IEnumerable<MigrationItem> GetByConfigurationId(Guid configurationId, MigrationItemsFilter filter = null)
        {
            var (fromClause, parameters) = BuildMigrationItemsQuery(configurationId, filter);
            string query = "SELECT i.*" + Environment.NewLine + fromClause + BuildOrderAndPaging(filter);

            return _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, GET_CONFIGURATION_MIGRATION_ITEMS);
                    return connection.Query<MigrationItem>(query, parameters).ToList();
                }
            }, "Get migration items by configuration ID and filters");
        }

        /// <summary>
        /// TotalCount counts the configuration's items of its batch type, TotalFilteredCount those
        /// that also match the filter.
        /// </summary>
        public PagedMigrationItemResult GetByConfigurationIdWithTotalItems(Guid configurationId, MigrationItemsFilter filter = null)
        {
            var (fromClause, parameters) = BuildMigrationItemsQuery(configurationId, filter);
            string itemsQuery = "SELECT i.*" + Environment.NewLine + fromClause + BuildOrderAndPaging(filter);
            string countQuery = "SELECT COUNT(*)" + Environment.NewLine + BuildMigrationItemsFromClause(new MigrationItemsFilter());
            string countQueryFiltered = "SELECT COUNT(*)" + Environment.NewLine + fromClause;

            return _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, GET_CONFIGURATION_MIGRATION_ITEMS);
                    return new PagedMigrationItemResult
                    {
                        Items = connection.Query<MigrationItem>(itemsQuery, parameters).ToList(),
                        TotalCount = connection.ExecuteScalar<int>(countQuery, parameters),
                        TotalFilteredCount = connection.ExecuteScalar<int>(countQueryFiltered, parameters)
                    };
                }
            }, "Get migration items by configuration ID and filters with total count");
        }

        public List<int> GetIds(Guid configurationId, MigrationItemsFilter filter = null)
        {
            var (fromClause, parameters) = BuildMigrationItemsQuery(configurationId, filter);
            string query = "SELECT i.[Id]" + Environment.NewLine + fromClause;

            return _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, GET_CONFIGURATION_MIGRATION_ITEMS);
                    return connection.Query<int>(query, parameters).ToList();
                }
            }, "Get migration ids by configuration ID and filters");
        }

        public List<MigrationItemRef> GetRefsByIds(Guid configurationId, List<int> ids)
        {
            return GetList<MigrationItemRef>(GET_CONFIGURATION_MIGRATION_ITEM_REFS_BY_IDS, new
            {
                ConfigurationId = configurationId,
                Ids = DbHelpers.AsTableValuedParameter((ids ?? new List<int>()).Select(b => new IntegerValue(b)).ToList(), ARRAY_TYPE)
            }).ToList();
        }

        /// <summary>
        /// This repository keeps migration item passwords as the callers give them and reads them
        /// back unchanged, so there is no plaintext to convert here: nothing is rewritten and 0 is
        /// returned. (The PostgreSQL repository encrypts passwords with the instance key.)
        /// </summary>
        public int EncryptPlaintextPasswords()
        {
            return 0;
        }

        private static string BuildOrderAndPaging(MigrationItemsFilter filter)
        {
            var query = new StringBuilder(Environment.NewLine);
            if (!string.IsNullOrEmpty(filter?.SortingColumn))
            {
                var property = typeof(MigrationItem).GetProperties()
                    .FirstOrDefault(p => string.Compare(p.Name, filter.SortingColumn, StringComparison.InvariantCultureIgnoreCase) == 0);
                if (property == null)
                {
                    throw new ArgumentException($"Invalid sorting column name: {filter.SortingColumn}");
                }

                query.AppendLine($"ORDER BY i.[{property.Name}] {(filter.SortingDirection == SortingDirection.DESCENDING ? "DESC" : "ASC")}, i.[Id] ASC");
            }
            else
            {
                query.AppendLine("ORDER BY i.[ImportName] ASC, i.[Id] ASC");
            }

            // SQL Server pages with OFFSET/FETCH; a page length without a start begins at row 0.
            if (filter?.PageStart != null || filter?.PageLength != null)
            {
                query.AppendLine(filter.PageStart != null ? "OFFSET @PageStart ROWS" : "OFFSET 0 ROWS");
                if (filter.PageLength != null)
                {
                    query.AppendLine("FETCH NEXT @PageLength ROWS ONLY");
                }
            }

            return query.ToString();
        }

        private (string fromClause, DynamicParameters parameters) BuildMigrationItemsQuery(Guid configurationId, MigrationItemsFilter filter)
        {
            filter = filter ?? new MigrationItemsFilter();

            var parameters = new DynamicParameters();
            parameters.Add("ConfigurationId", configurationId);
            parameters.Add("PageLength", filter.PageLength);
            parameters.Add("PageStart", filter.PageStart);
            parameters.Add("SearchText", filter.SearchText);
            if (filter.ExportUserTypes != null && filter.ExportUserTypes.Any()) parameters.Add("ExportUserTypes", filter.ExportUserTypes.Select(t => (int)t).ToArray());
            if (filter.ImportUserTypes != null && filter.ImportUserTypes.Any()) parameters.Add("ImportUserTypes", filter.ImportUserTypes.Select(t => (int)t).ToArray());
            if (filter.ImportNames != null && filter.ImportNames.Any()) parameters.Add("ImportNames", filter.ImportNames.ToArray());
            parameters.Add("Migrate", filter.Migrate);
            parameters.Add("Priority", filter.Priority);
            parameters.Add("Mail", filter.Mail);
            parameters.Add("Contacts", filter.Contacts);
            parameters.Add("Tasks", filter.Tasks);
            parameters.Add("Drive", filter.Drive);
            parameters.Add("Sites", filter.Sites);
            parameters.Add("Calendar", filter.Calendar);
            parameters.Add("Notes", filter.Notes);
            parameters.Add("Channels", filter.Channels);
            parameters.Add("LinksParser", filter.LinksParser);

            return (BuildMigrationItemsFromClause(filter), parameters);
        }

        /// <summary>
        /// Batch type 100 or none means no restriction by export type.
        /// </summary>
        private static string BuildMigrationItemsFromClause(MigrationItemsFilter filter)
        {
            var fromClause = new StringBuilder();
            fromClause.AppendLine("FROM [dbo].[ConfigurationMigrationItems] AS i");
            fromClause.AppendLine("INNER JOIN [dbo].[Configurations] AS c ON c.[Id] = i.[ConfigurationId]");
            fromClause.AppendLine("WHERE i.[ConfigurationId] = @ConfigurationId");
            fromClause.AppendLine("AND (c.[MigrationItemsBatchType] IS NULL OR c.[MigrationItemsBatchType] = 100 OR i.[ExportType] = c.[MigrationItemsBatchType])");

            if (filter.ExportUserTypes != null && filter.ExportUserTypes.Any()) fromClause.AppendLine("AND i.[ExportType] IN @ExportUserTypes");
            if (filter.ImportUserTypes != null && filter.ImportUserTypes.Any()) fromClause.AppendLine("AND i.[ImportType] IN @ImportUserTypes");
            if (filter.ImportNames != null && filter.ImportNames.Any()) fromClause.AppendLine("AND i.[ImportName] IN @ImportNames");
            if (filter.Migrate != null) fromClause.AppendLine("AND i.[Migrate] = @Migrate");
            if (filter.Priority != null) fromClause.AppendLine("AND i.[Priority] = @Priority");
            if (filter.Mail != null) fromClause.AppendLine("AND i.[Mail] = @Mail");
            if (filter.Contacts != null) fromClause.AppendLine("AND i.[Contacts] = @Contacts");
            if (filter.Tasks != null) fromClause.AppendLine("AND i.[Tasks] = @Tasks");
            if (filter.Drive != null) fromClause.AppendLine("AND i.[Drive] = @Drive");
            if (filter.Sites != null) fromClause.AppendLine("AND i.[Sites] = @Sites");
            if (filter.Calendar != null) fromClause.AppendLine("AND i.[Calendar] = @Calendar");
            if (filter.Notes != null) fromClause.AppendLine("AND i.[Notes] = @Notes");
            if (filter.Channels != null) fromClause.AppendLine("AND i.[Channels] = @Channels");
            if (filter.LinksParser != null) fromClause.AppendLine("AND i.[LinksParser] = @LinksParser");
            if (!string.IsNullOrEmpty(filter.SearchText))
            {
                fromClause.AppendLine("AND (LOWER(i.[ExportName]) LIKE LOWER('%' + @SearchText + '%') OR LOWER(i.[ImportName]) LIKE LOWER('%' + @SearchText + '%'))");
            }

            return fromClause.ToString();
        }
    }
}
