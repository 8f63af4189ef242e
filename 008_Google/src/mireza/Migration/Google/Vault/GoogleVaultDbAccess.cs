/*
 * Persists matters through CentralisedObjectManager and writes cache rows into the local database.
 * Matter reads and deletes are narrowed by lists of equality DbConstraints, and SendMatters pushes
 * a single user's objects to central storage. BulkInsertObjectsInLocalDb turns each object into a
 * field dictionary and inserts them all in one call. The export processor uses it to cache labels
 * in batches.
 */
using System.Collections.Generic;
using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Implementation of IGoogleVaultDbAccess
    /// </summary>
    public class GoogleVaultDbAccess : IGoogleVaultDbAccess
    {
        /// <summary>
        /// Passed to every CentralisedObjectManager call and to DbAccessFactory, so all reads and
        /// writes go to the storage this configuration selects.
        /// </summary>
        private readonly Configuration configuration;
        
        /// <summary> Public Constructor. </summary>
        /// <param name="configuration"> Project configuration. </param>
        public GoogleVaultDbAccess(Configuration configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));

            this.configuration = configuration;
        }

        /// <summary>
        /// Save matter
        /// </summary>
        /// <param name="internalMatter">internal matter</param>
        public void SaveMatter(InternalMatter internalMatter)
        {
            ThrowIf.Argument.IsNull(internalMatter, nameof(internalMatter));
            
            CentralisedObjectManager<InternalMatter>.WriteObject(configuration, internalMatter);
        }

        /// <summary>
        /// Read a list of matters from db.
        /// </summary>
        /// <param name="userId">userId</param>
        /// <returns> matter list
        /// </returns>
        public IEnumerable<InternalMatter> GetMatters(string userId)
        {
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            // A single constraint, so every matter whose user id field equals userId is returned.
            var constraints = new List<DbConstraint>()
                              {
                                  new DbConstraint
                                  {
                                      Name = DbAccess.UserIdField,
                                      Value = userId,
                                      Operator = SQLOperator.EqualTo
                                  }
                              };
            return CentralisedObjectManager<InternalMatter>.GetObjectsFromCentralStorage(configuration, constraints);
        }

        /// <summary>
        /// delete a matter from db.
        /// </summary>
        /// <param name="id">matter id</param>
        /// <param name="userId">userId</param>
        public void DeleteMatter(string id, string userId)
        {
            ThrowIf.Argument.IsEmpty(id, nameof(id));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            // Both constraints must match, so a matter is removed only if it has this id and also
            // belongs to userId. An id owned by another user deletes nothing.
            var constraints = new List<DbConstraint>()
                              {
                                  new DbConstraint
                                  {
                                      Name = DbAccess.IdField,
                                      Value = id,
                                      Operator = SQLOperator.EqualTo
                                  },
                                  new DbConstraint
                                  {
                                      Name = DbAccess.UserIdField,
                                      Value = userId,
                                      Operator = SQLOperator.EqualTo
                                  }
                              };
            CentralisedObjectManager<InternalMatter>.DeleteObjectsFromCentralStorage(configuration, constraints, userId);
        }

        /// <summary>
        /// Send matter
        /// </summary>
        /// <param name="userId">user id</param>
        public void SendMatters(string userId)
        {
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            
            // The user id is wrapped in a one-element list because the manager takes a list of
            // users.
            CentralisedObjectManager<InternalMatter>.SendObjectsToCentralStorage(
                configuration, new List<string> {userId}, false);
        }

        /// <summary>
        /// bulk insert objects in local db for file caching.
        /// </summary>
        /// <typeparam name="T">type</typeparam>
        /// <param name="userId">user id</param>
        /// <param name="objectsToCache">objects to cache</param>
        public void BulkInsertObjectsInLocalDb<T>(string userId, List<T> objectsToCache)
        {
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsEmpty(objectsToCache, nameof(objectsToCache));

            // Each object must convert to a field-name-to-value map for BulkInsert. The cast
            // throws InvalidCastException if AsDictionary returns some other IDictionary type.
            var dbValues = new List<Dictionary<string, object>>();
            foreach (T toCache in objectsToCache)
            {
                dbValues.Add((Dictionary<string, object>)toCache.AsDictionary());
            }

            // The table is chosen by typeof(T) in the local db. Because createTable is false, that
            // table must already exist before the insert.
            DbAccessFactory.Create(configuration, typeof(T), userId, isLocal: true, createTable: false)
                           .BulkInsert(dbValues);
        }
    }
}
