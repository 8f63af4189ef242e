/*
 * Generic repository that tags each write with a user id: update, insert and delete call the
 * function names held by the base class, with parameters run through DbHelpers.ExtendWithAudit.
 */
using mireza.Common;
using Npgsql;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    public class AuditingRepositoryPostgre<TEntity, TId> : RepositoryPostgre<TEntity, TId> where TEntity : EntityBase<TId>
    {
        public AuditingRepositoryPostgre(
            IConnectionFactory connectionFactory,
            IRetryExecuter retryExecuter,
            string getByIdSp,
            string getAllSp,
            string insertSp,
            string deleteSp,
            string updateSp) : base(connectionFactory, retryExecuter, getByIdSp, getAllSp, insertSp, deleteSp, updateSp) { }

        public virtual void Update(TEntity entity, Guid userId)
        {
            ExecuteFunction(_updateSp, DbHelpers.ExtendWithAudit(entity, userId));
        }

        public virtual void Insert(TEntity entity, Guid userId)
        {
            // The insert function's scalar result is written back to entity.Id, so the caller's
            // object carries its new key after the call.
            entity.Id = ExecuteScalarFunctionInternal<TId>(_insertSp, DbHelpers.ExtendWithAudit(entity, userId));
        }

        public virtual void Delete(TId id, Guid userId)
        {
            // Delete has no entity, so the id is wrapped in an object with an Id property before
            // the user id is added.
            ExecuteFunction(_deleteSp, DbHelpers.ExtendWithAudit(new { Id = id }, userId));
        }
    }
}
