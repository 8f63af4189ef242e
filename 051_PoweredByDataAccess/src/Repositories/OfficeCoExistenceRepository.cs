/*
 * Reads and writes office co-existence records and their progress steps through the stored
 * procedures named by the constants below. Every public method follows one pattern: it hands a
 * lambda to the inherited retry executer, and that lambda creates a connection, opens it with the
 * procedure name, runs one Dapper call and disposes the connection. Because the connection is made
 * inside the lambda, each retry attempt starts on a fresh connection rather than reusing one that
 * failed. Apart from the injected factory and executer, the methods share no state.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using Dapper;
using PoweredBy.Common.Models.CoExistence;
using PoweredBy.DataAccess.Models.OfficeCoExistence;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PoweredBy.DataAccess.Repositories
{
    /// <summary>
    /// Gets _connectionFactory, _retryExecuter, OpenConnection and QueryLogInfo from
    /// BaseQueryRepository, and keeps no fields of its own besides the procedure names.
    /// </summary>
    public class OfficeCoExistenceRepository : BaseQueryRepository, IOfficeCoExistenceRepository
    {
        /// <summary>
        /// Each name is used three times in its method: as the command text, in OpenConnection and
        /// in QueryLogInfo. Changing a constant here therefore changes all three uses together.
        /// </summary>
        private const string GET_BY_ID_SP = "OfficeCoExistence_GetById";
        private const string CREATE_SP = "OfficeCoExistence_Create";
        private const string RESET_RUNNING_STATUSES_SP = "OfficeCoExistence_ResetRunningStatuses";
        private const string SET_STATUS_SP = "OfficeCoExistence_SetStatus";
        private const string ADD_PROGRESS_STEP_SP = "OfficeCoExistence_AddProgressStep";
        private const string UPDATE_PROGRESS_STEP_SP = "OfficeCoExistence_UpdateProgressStep";
        private const string GET_PROGRESS_SP = "OfficeCoExistence_GetProgress";

        public OfficeCoExistenceRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
        {
        }

        /// <summary>
        /// Adds one progress row and returns the int the procedure selects. SingleOrDefault gives 0
        /// when the procedure selects no row and throws when it selects two or more, so the
        /// procedure must return at most one value.
        /// </summary>
        public int AddProgressStep(OfficeCoExistenceProgressEntry entry)
        {
            return _retryExecuter.Execute(
                () =>
                {
                    using (var connection = _connectionFactory.CreateConnection())
                    {
                        OpenConnection(connection, ADD_PROGRESS_STEP_SP);

                        return connection.Query<int>(ADD_PROGRESS_STEP_SP,
                            new
                            {
                                officeCoExistenceId = entry.OfficeCoExistenceId,
                                step = entry.Step,
                                message = entry.Message,
                                status = entry.Status
                            },
                            commandType: CommandType.StoredProcedure).SingleOrDefault();
                    }
                },
                QueryLogInfo(ADD_PROGRESS_STEP_SP)
                );
        }

        /// <summary>
        /// The status is always InProgress for a new record; callers choose only the id and the two
        /// domains.
        /// </summary>
        public void Create(string id, string sourceDomain, string destinationDomain)
        {
            _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, CREATE_SP);

                    connection.Execute(CREATE_SP,
                        new
                        {
                            id,
                            sourceDomain,
                            destinationDomain,
                            status = OfficeCoExistenceStatus.InProgress
                        },
                        commandType: CommandType.StoredProcedure);
                }
            },
                QueryLogInfo(CREATE_SP)
                );
        }

        /// <summary>
        /// Returns null when no row matches the id, because SingleOrDefault on an empty result
        /// gives the default of a reference type. Two or more matching rows make it throw.
        /// </summary>
        public OfficeCoExistenceEntry GetById(string id)
        {
            return _retryExecuter.Execute(
                () =>
                {
                    using (var connection = _connectionFactory.CreateConnection())
                    {
                        OpenConnection(connection, GET_BY_ID_SP);

                        return connection.Query<OfficeCoExistenceEntry>(GET_BY_ID_SP,
                            new
                            {
                                id = id
                            },
                            commandType: CommandType.StoredProcedure).SingleOrDefault();
                    }
                },
                QueryLogInfo(GET_BY_ID_SP)
                );
        }

        /// <summary>
        /// Dapper buffers Query results by default, so the rows are read in full before the using
        /// block disposes the connection. An id with no steps gives an empty sequence rather than
        /// null.
        /// </summary>
        public IEnumerable<OfficeCoExistenceProgressEntry> GetProgress(string id)
        {
            return _retryExecuter.Execute(
                () =>
                {
                    using (var connection = _connectionFactory.CreateConnection())
                    {
                        OpenConnection(connection, GET_PROGRESS_SP);

                        return connection.Query<OfficeCoExistenceProgressEntry>(GET_PROGRESS_SP,
                            new
                            {
                                id = id
                            },
                            commandType: CommandType.StoredProcedure);
                    }
                },
                QueryLogInfo(GET_PROGRESS_SP)
                );
        }

        /// <summary>
        /// The null argument makes Dapper send no parameters. The procedure therefore acts on
        /// whichever rows it selects itself, not on a single id.
        /// </summary>
        public void ResetRunningStatuses()
        {
            _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, RESET_RUNNING_STATUSES_SP);

                    connection.Execute(RESET_RUNNING_STATUSES_SP,
                        null,
                        commandType: CommandType.StoredProcedure);
                }
            },
                QueryLogInfo(RESET_RUNNING_STATUSES_SP)
                );
        }

        /// <summary>
        /// completedOn defaults to null and is then sent as a null parameter, so a status change
        /// without a completion time is still a single call.
        /// </summary>
        public void SetStatus(string id, OfficeCoExistenceStatus status, DateTime? completedOn = null)
        {
            _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, SET_STATUS_SP);

                    connection.Execute(SET_STATUS_SP,
                        new
                        {
                            id,
                            status,
                            completedOn
                        },
                        commandType: CommandType.StoredProcedure);
                }
            },
                QueryLogInfo(SET_STATUS_SP)
                );
        }

        /// <summary>
        /// Takes an int id, unlike the string ids of the record methods, and sends the new step
        /// status and message for that one step.
        /// </summary>
        public void UpdateProgressStep(int id, OfficeCoExistenceProgressStepStatus status, string message)
        {
            _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, UPDATE_PROGRESS_STEP_SP);

                    connection.Execute(UPDATE_PROGRESS_STEP_SP,
                        new
                        {
                            id,
                            status,
                            message
                        },
                        commandType: CommandType.StoredProcedure);
                }
            },
                QueryLogInfo(UPDATE_PROGRESS_STEP_SP)
                );
        }
    }
}
