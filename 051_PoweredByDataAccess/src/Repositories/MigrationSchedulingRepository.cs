/*
 * Reads and writes migration schedules through three stored procedures. Get and GetAsync send
 * CustomerId, ProjectId and ConfigurationId, each possibly null, to the same get procedure. The
 * single-configuration Get reuses the filtered one with only ConfigurationId set. Insert stores
 * the schedule type as its integer value, and Delete removes rows by configuration id.
 */
using Dapper;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace PoweredBy.DataAccess.Repositories
{
    public class MigrationSchedulingRepository : BaseRepository<MigrationSchedulingEntry>, IMigrationSchedulingRepository
    {
        private const string GET_SP = "MigrationScheduling_Get";
        private const string INSERT_SP = "MigrationScheduling_Insert";
        private const string DELETE_SP = "MigrationScheduling_Delete";

        public MigrationSchedulingRepository(IConnectionFactory connectionFactory, mireza.Common.IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
        {
        }

        public MigrationSchedulingEntry Get(Guid configurationId)
        {
            // The cast to Guid? makes the call bind to the three-parameter overload; a plain Guid
            // would match this method again and recurse. FirstOrDefault returns null when no row
            // comes back and ignores any extra rows.
            return Get(configurationId: (Guid?)configurationId).FirstOrDefault();
        }

        public List<MigrationSchedulingEntry> Get(Guid? customerId = null, Guid? projectId = null, Guid? configurationId = null)
        {
            var parameters = new
            {
                CustomerId = customerId,
                ProjectId = projectId,
                ConfigurationId = configurationId
            };

            return GetList<MigrationSchedulingEntry>(GET_SP, parameters).ToList();
        }

        public void Insert(MigrationSchedulingEntry entry)
        {
            var parameters = new
            {
                entry.ConfigurationId,
                ScheduleType = (int) entry.ScheduleType,
                entry.Data
            };

            Execute(INSERT_SP, parameters);
        }

        public void Delete(Guid configurationId)
        {
            Execute(DELETE_SP, new
            {
                ConfigurationId = configurationId
            });
        }

        public async Task<List<MigrationSchedulingEntry>> GetAsync(Guid? customerId = null, Guid? projectId = null, Guid? configurationId = null)
        {
            var parameters = new
            {
                CustomerId = customerId,
                ProjectId = projectId,
                ConfigurationId = configurationId
            };

            // Gives the same results as the synchronous Get, but the query is awaited.
            return (await QueryAsync<MigrationSchedulingEntry>(GET_SP, parameters)).ToList();
        }

        /// <summary>
        /// This path is not wrapped in the retry executer, so a failure reaches the caller on the
        /// first attempt. Awaiting inside the using block keeps the connection open until the query
        /// completes.
        /// </summary>
        private async Task<IEnumerable<TEntry>> QueryAsync<TEntry>(string sp, object parameters)
        {
            using (IDbConnection connection = _connectionFactory.CreateConnection())
            {
                OpenConnection(connection, sp);
                return await connection.QueryAsync<TEntry>(sp, parameters, commandType: CommandType.StoredProcedure);
            }
        }
    }
}
