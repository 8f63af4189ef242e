/*
 * Provides a generic repository that maps get-by-id, get-all, insert, delete and update onto five
 * PostgreSQL function names fixed at construction. Each operation runs through a
 * BaseRepositoryPostgre helper.
 */
using System.Collections.Generic;
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Paged;
using PoweredBy.DataAccess.Repositories;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class RepositoryPostgre<TEntity, TId> : BaseRepositoryPostgre<TEntity>, IRepository<TEntity, TId> where TEntity : EntityBase<TId>
{
    protected readonly string _getByIdSp;
    protected readonly string _getAllSp;
    protected readonly string _insertSp;
    protected readonly string _deleteSp;
    protected readonly string _updateSp;


    protected RepositoryPostgre(
        IConnectionFactory connectionFactory,
        IRetryExecuter retryExecuter,
        string getByIdSp,
        string getAllSp,
        string insertSp,
        string deleteSp,
        string updateSp) : base(connectionFactory, retryExecuter)
    {
        _getByIdSp = getByIdSp;
        _getAllSp = getAllSp;
        _insertSp = insertSp;
        _deleteSp = deleteSp;
        _updateSp = updateSp;
    }

    public virtual TEntity? GetById(TId id)
    {
        // Sends the id as p_Id. The nullable return comes from the single-row helper.
        return ExecuteSingleFunctionInternal<TEntity>(_getByIdSp, new { p_Id = id });
    }

    public virtual IEnumerable<TEntity> GetAll()
    {
        return GetList<TEntity>(_getAllSp);
    }

    /// <summary>
    /// Passes the whole entity as the parameter object and assigns the scalar the function returns
    /// to entity.Id, replacing any Id set before the call.
    /// </summary>
    public virtual void Insert(TEntity entity)
    {
        entity.Id = ExecuteScalarFunctionInternal<TId>(_insertSp, entity);
    }

    public virtual void Delete(TId id)
    {
        ExecuteFunction(_deleteSp, new {p_Id = id});
    }

    public virtual void Update(TEntity entity)
    {
        // Passes the entity itself, not a p_-prefixed object, so its property names are used as
        // the parameters.
        ExecuteFunction(_updateSp, entity);
    }
}
