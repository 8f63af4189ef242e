/*
 * Persists migration readiness checks for a configuration through stored procedures: a summary
 * entry looked up by configuration id, plus progress entries with their own ids. Every method
 * writes out the same block itself. Inside _retryExecuter.Execute it creates a connection from the
 * factory, opens it with OpenConnection (passing the procedure name), runs the procedure through
 * Dapper, and disposes the connection when the using block ends. Each run of the lambda therefore
 * works on its own connection. The read methods call the executer with only the log info, while
 * the write methods also pass false for the zero-rows-affected retry.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using Dapper;
using PoweredBy.DataAccess.Models.MigrationReadiness;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PoweredBy.DataAccess.Repositories
{
    public class MigrationReadinessRepository : BaseQueryRepository, IMigrationReadinessRepository
    {
        private const string INSERT_SP = "MigrationReadiness_Insert";
        private const string GET_SP = "MigrationReadiness_Get";
        private const string RESET_RUNNING_STATUSES_SP = "MigrationReadiness_ResetRunningStatuses";
        private const string UPDATE_SP = "MigrationReadiness_Update";
        private const string INSERT_PROGRESS_ENTRY_SP = "MigrationReadiness_InsertProgressEntry";
        private const string UPDATE_PROGRESS_ENTRY_SP = "MigrationReadiness_UpdateStatusProgressEntry";
        private const string GET_PROGRESS_SP = "MigrationReadiness_GetProgress";
        private const string IS_OTHER_RUNNING_SP = "MigrationReadiness_IsOtherRunning";

        
        public MigrationReadinessRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
        {
        }

        public MigrationReadinessEntry Get(Guid configurationId)
        {
            // The lambda's return value becomes the result of the executer call, so the entry read
            // on the successful attempt is what this method returns.
            var result = _retryExecuter.Execute(() =>
            {
                using (IDbConnection connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, GET_SP);

                    return connection.Query<MigrationReadinessEntry>(
                        GET_SP,
                        new { ConfigurationId = configurationId },
                        commandType: CommandType.StoredProcedure
                    ).SingleOrDefault();
                }
            },
                QueryLogInfo(GET_SP));
            return result;
        }

        public IEnumerable<MigrationReadinessProgressEntry> GetProgress(Guid configurationId)
        {
            var result = _retryExecuter.Execute(() =>
            {
                using (IDbConnection connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, GET_PROGRESS_SP);

                    // Dapper buffers the rows by default, so the sequence is filled before the
                    // using block disposes the connection and can be enumerated afterwards.
                    return connection.Query<MigrationReadinessProgressEntry>(
                        GET_PROGRESS_SP,
                        new { ConfigurationId = configurationId },
                        commandType: CommandType.StoredProcedure
                    );
                }
            },
                QueryLogInfo(GET_PROGRESS_SP));
            return result;
        }

        public void Insert(MigrationReadinessEntry entry)
        {
            _retryExecuter.Execute(() =>
            {
                using (IDbConnection connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, INSERT_SP);

                    // CompletedDate, Warnings and ResultsPath are sent at insert time as well, so
                    // an entry created before completion passes whatever those properties hold at
                    // that moment.
                    connection.Execute(
                        INSERT_SP,
                        new
                        {
                            entry.ConfigurationId,
                            entry.Status,
                            entry.ImportDomain,
                            entry.CompletedDate,
                            entry.Warnings,
                            entry.ResultsPath
                        },
                        commandType: CommandType.StoredProcedure
                    );
                }
            },
                QueryLogInfo(INSERT_SP), retryOnZeroRowsAffected: false);
        }

        public void InsertProgressEntry(MigrationReadinessProgressEntry entry)
        {
            _retryExecuter.Execute(() =>
            {
                using (IDbConnection connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, INSERT_PROGRESS_ENTRY_SP);

                    // The Id comes from the caller's entry, so the caller chooses the progress
                    // entry's key before inserting.
                    connection.Execute(
                        INSERT_PROGRESS_ENTRY_SP,
                        new
                        {
                            entry.Id,
                            entry.ConfigurationId,
                            entry.Status,
                            entry.Title,
                            entry.Message,
                            entry.ValidatorType
                        },
                        commandType: CommandType.StoredProcedure
                    );
                }
            },
                QueryLogInfo(INSERT_PROGRESS_ENTRY_SP), retryOnZeroRowsAffected: false);
        }

        /// <summary>
        /// Takes no parameters; which rows count as running is decided by the procedure alone.
        /// </summary>
        public void ResetRunningStatuses()
        {
            _retryExecuter.Execute(() =>
            {
                using (IDbConnection connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, RESET_RUNNING_STATUSES_SP);

                    // Finding no running rows to reset is a normal outcome, which is why zero
                    // affected rows must not trigger a retry.
                    connection.Execute(
                        RESET_RUNNING_STATUSES_SP,
                        commandType: CommandType.StoredProcedure
                    );
                }
            },
                QueryLogInfo(RESET_RUNNING_STATUSES_SP), retryOnZeroRowsAffected: false);
        }

        public void Update(MigrationReadinessEntry entry)
        {
            _retryExecuter.Execute(() =>
            {
                using (IDbConnection connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, UPDATE_SP);

                    // ImportDomain is not among the values passed, unlike Insert, so this call
                    // cannot change it.
                    connection.Execute(
                        UPDATE_SP,
                        new
                        {
                            entry.ConfigurationId,
                            entry.Status,
                            entry.CompletedDate,
                            entry.ResultsPath,
                            entry.Warnings
                        },
                        commandType: CommandType.StoredProcedure
                    );
                }
            },
                QueryLogInfo(UPDATE_SP),
                false);
        }

        public void UpdateProgressEntry(Guid id, string message, TestStatus status)
        {
            _retryExecuter.Execute(() =>
            {
                using (IDbConnection connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, UPDATE_PROGRESS_ENTRY_SP);

                    connection.Execute(
                        UPDATE_PROGRESS_ENTRY_SP,
                        new
                        {
                            Id = id,
                            Message = message,
                            Status = status,
                        },
                        commandType: CommandType.StoredProcedure
                    );
                }
            },
                QueryLogInfo(UPDATE_PROGRESS_ENTRY_SP),
                false);
        }

        public bool IsOtherRunning(Guid configurationId)
        {
            bool result = _retryExecuter.Execute(() =>
            {
                using (IDbConnection connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, IS_OTHER_RUNNING_SP);

                    // The procedure's single bool is read with SingleOrDefault, so an empty result
                    // gives false, meaning no other run is reported.
                    return connection.Query<bool>(
                        IS_OTHER_RUNNING_SP,
                        new
                        {
                            ConfigurationId = configurationId,
                        },
                        commandType: CommandType.StoredProcedure
                        ).SingleOrDefault();
                }
            },
                QueryLogInfo(IS_OTHER_RUNNING_SP));

            return result;
        }

    }
}
