/*
 * Generic write operations for entities keyed by TId, each taking the Guid of the acting user.
 */
namespace PoweredBy.DataAccess.Repositories
{
    using System;

    public interface IAuditRepository<TEntity, in TId> where TEntity : Models.EntityBase<TId>
    {
        void Insert(TEntity entity, Guid userId);

        void Delete(TId id, Guid userId);

        void Update(TEntity entity, Guid userId);
    }
}
