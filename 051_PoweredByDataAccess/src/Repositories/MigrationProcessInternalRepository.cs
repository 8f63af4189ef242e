/*
 * Wraps five stored procedures for a migration record keyed by a string id. Insert stores a
 * migration data string, Get reads one entry back, UpdateMigrationStartDate sets its start date,
 * Delete removes one id and Cleanup runs a procedure with no parameters. Each method hands a
 * procedure name and an anonymous object to the base Execute or Get helper, and the object's
 * property names are the names its values are passed under.
 */
using System;
using Dapper;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
    public class MigrationProcessInternalRepository : BaseRepository<MigrationProcessInternalEntry>, IMigrationProcessInternalRepository
    {
        private const string GET_SP = "GetMigrationProcessInternal";
        private const string INSERT_SP = "InsertMigrationProcessInternal";
        private const string DELETE_SP = "DeleteMigrationProcessInternal";
        private const string CLEANUP_SP = "CleanupMigrationProcessInternal";
        private const string UPDATE_MIGRATION_START_DATE_SP = "UpdateMigrationProcessInternalMigrationStartDate";

        public MigrationProcessInternalRepository(IConnectionFactory connectionFactory, mireza.Common.IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
        {
        }

        public void Insert(string id, string migrationData)
        {
            // The string argument goes out under the name MigrationDataJson, not migrationData, so
            // that name has to match the procedure's parameter.
            Execute(INSERT_SP, new
            {
                Id = id,
                MigrationDataJson = migrationData
            });
        }

        public void Delete(string id)
        {
            Execute(DELETE_SP, new
            {
                Id = id
            });
        }

        public void Cleanup()
        {
            Execute(CLEANUP_SP);
        }

        public MigrationProcessInternalEntry Get(string id)
        {
            return Get(GET_SP, new
            {
                Id = id
            });
        }

        public void UpdateMigrationStartDate(string id, DateTime migrationStartDate)
        {
            Execute(UPDATE_MIGRATION_START_DATE_SP, new
            {
                Id = id,
                MigrationStartDate = migrationStartDate
            });
        }
    }
}
