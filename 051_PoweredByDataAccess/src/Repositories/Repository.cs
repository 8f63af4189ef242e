/*
 * A generic stored-procedure repository: the constructor fixes five procedure names, and each CRUD
 * method passes one of them to a base-class helper. Derived classes choose the names and may
 * override any method, as ProjectRepository does for insert and update.
 */
using PoweredBy.DataAccess.Models;
using System.Collections.Generic;
using DapperSqlMapper = Dapper.SqlMapper;
using CommonIRetryExecuter = mireza.Common.IRetryExecuter;

namespace PoweredBy.DataAccess.Repositories
{
    /// <summary>
    /// Implementation of <see cref="IRepository{TEntity, TId}"/>.
    /// </summary>
    /// <typeparam name="TEntity">The generic entity class.</typeparam>
    /// <typeparam name="TId">The entity Id type.</typeparam>
    public class Repository<TEntity, TId> : BaseRepository<TEntity>, IRepository<TEntity, TId> where TEntity : EntityBase<TId>
    {
        /// <summary>
        /// These names are set once in the constructor and are read both here and by derived
        /// overrides that call Dapper directly.
        /// </summary>
        protected readonly string _getByIdSp;

        protected readonly string _getAllSp;

        protected readonly string _insertSp;

        protected readonly string _deleteSp;

        protected readonly string _updateSp;

        protected Repository(IConnectionFactory connectionFactory, CommonIRetryExecuter retryExecuter,
            string getByIdSp, string getAllSp,
            string insertSp, string deleteSp, string updateSp) : base(connectionFactory, retryExecuter)
        {
            _getByIdSp = getByIdSp;
            _getAllSp = getAllSp;
            _insertSp = insertSp;
            _deleteSp = deleteSp;
            _updateSp = updateSp;
        }

        public virtual TEntity GetById(TId id)
        {
            return ExecuteQuerySingle(_getByIdSp, new { id });
        }

        public virtual IEnumerable<TEntity> GetAll()
        {
            // null is passed as the parameter object, whereas ProjectRepository reuses this same
            // procedure name with a customerId argument.
            return GetList(_getAllSp, null);
        }

        public virtual void Insert(TEntity entity)
        {
            // The value returned by ExecuteScalar is written into entity.Id, which replaces any Id
            // the caller set before inserting.
            entity.Id = ExecuteScalar<TId>(_insertSp, entity);
        }

        public virtual void Delete(TId id)
        {
            Execute(_deleteSp, new { id });
        }

        public virtual void Update(TEntity entity)
        {
            Execute(_updateSp, entity);
        }
    }
}
