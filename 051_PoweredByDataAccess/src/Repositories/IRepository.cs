/*
 * Generic CRUD contract for EntityBase<TId> entities: get one by id, get all, insert, update, and
 * delete by id.
 */
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Repositories
{
    public interface IRepository<TEntity, in TId> where TEntity : Models.EntityBase<TId>
    {
        TEntity GetById(TId id);

        IEnumerable<TEntity> GetAll();

        void Insert(TEntity entity);

        void Delete(TId id);

        void Update(TEntity entity);
    }
}
