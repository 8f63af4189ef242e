/*
 * Adds insert, update and delete overloads to the generic stored-procedure repository that also
 * pass the acting user's id, merged into the parameters by DbHelpers.ExtendWithAudit. Procedure
 * names arrive through the constructor and are held by the base class. Each call opens its own
 * connection directly, without the retry executer.
 */
using mireza.Common;
using Dapper;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Data;

namespace PoweredBy.DataAccess.Repositories
{
    public class AuditingRepository<TEntity, TId> : Repository<TEntity, TId> where TEntity : EntityBase<TId>
    {
        public AuditingRepository(
            IConnectionFactory connectionFactory, IRetryExecuter retryExecuter,
            string getByIdSp, string getAllSp,
            string insertSp, string deleteSp, string updateSp)
            : base(connectionFactory, retryExecuter, getByIdSp, getAllSp, insertSp, deleteSp, updateSp)
        {

        }

        public void Update(TEntity entity, Guid userId)
        {
            using (var connection = _connectionFactory.CreateConnection())
            {
                connection.Open();

                connection.Execute(_updateSp,
                    DbHelpers.ExtendWithAudit(entity, userId),
                    commandType: CommandType.StoredProcedure);
            }
        }

        public void Insert(TEntity entity, Guid userId)
        {
            TId id;
            using (var connection = _connectionFactory.CreateConnection())
            {
                connection.Open();

                // The first column of the first row is taken as the new id and written back to
                // entity.Id after the connection is disposed; if no row comes back, Id becomes
                // default(TId).
                id = connection.ExecuteScalar<TId>(
                    _insertSp,
                    DbHelpers.ExtendWithAudit(entity, userId),
                    commandType: CommandType.StoredProcedure);
            }

            entity.Id = id;
        }

        public void Delete(TId id, Guid userId)
        {
            using (var connection = _connectionFactory.CreateConnection())
            {
                connection.Open();

                connection.Execute(_deleteSp, DbHelpers.ExtendWithAudit(new { Id = id }, userId),
                    commandType: CommandType.StoredProcedure);
            }
        }
    }
}
