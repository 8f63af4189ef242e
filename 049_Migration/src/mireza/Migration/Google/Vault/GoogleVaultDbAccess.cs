/*
 * Reads and writes InternalMatter records and bulk-caches objects per user. Central storage is
 * reached through CentralisedObjectManager, and the local database through IDbAccess instances
 * from DbAccessFactory. Central operations (SaveMatter, GetMatters, DeleteMatter, SendMatters)
 * pass the configuration plus a userId or filter. The *InLocalDb methods go through one cached
 * IDbAccess, which is rebuilt whenever the userId changes. Every lookup and delete filters by
 * UserId, and deletes also filter by Id, so one user's matters are never matched by another user's
 * call.
 */
using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core;
using System.Collections.Generic;

namespace mireza.Migration.Google.Vault
{
    public class GoogleVaultDbAccess : IGoogleVaultDbAccess
    {
        private readonly Configuration _configuration;

        /// <summary>
        /// Created on first use and reused while later calls pass the same userId; created again
        /// when a call passes a different user.
        /// </summary>
        private IDbAccess _iDbAccess;

        /// <summary>
        /// The user the cached _iDbAccess was created for. GetIDbAccess compares it with each
        /// request.
        /// </summary>
        private string _iDbAccessUserId;

        public GoogleVaultDbAccess(Configuration configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            _configuration = configuration;
        }

        public void SaveMatter(InternalMatter internalMatter)
        {
            ThrowIf.Argument.IsNull(internalMatter, nameof(internalMatter));

            // Unlike the other central methods, no userId is passed here, so the write goes by
            // whatever the InternalMatter itself carries.
            CentralisedObjectManager<InternalMatter>.WriteObject(
                _configuration, internalMatter);
        }

        public IEnumerable<InternalMatter> GetMatters(
            string userId)
        {
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            return CentralisedObjectManager<InternalMatter>
                .GetObjectsFromCentralStorage(
                    _configuration,
                    FilterByUserId(userId),
                    userId);
        }

        public void DeleteMatter(
            string id,
            string userId)
        {
            ThrowIf.Argument.IsEmpty(id, nameof(id));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            CentralisedObjectManager<InternalMatter>
                .DeleteObjectsFromCentralStorage(
                    _configuration,
                    FilterByIdAndUserId(id, userId),
                    userId);
        }

        /// <summary>
        /// Pushes one user's objects to central storage by wrapping the id in a one-element list,
        /// since the call takes a list of users.
        /// </summary>
        public void SendMatters(string userId)
        {
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            // Send to central
            CentralisedObjectManager<InternalMatter>
                .SendObjectsToCentralStorage(
                    _configuration,
                    new List<string>() { userId },
                    false);
        }

        public IEnumerable<InternalMatter> GetMattersInLocalDb(string userId)
        {
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            return GetIDbAccess(userId)
                .GetObjectsDeferred<InternalMatter>(
                    FilterByUserId(userId)
                    );
        }

        public void DeleteMatterInLocalDb(
            string id,
            string userId)
        {
            ThrowIf.Argument.IsEmpty(id,
                nameof(id));
            ThrowIf.Argument.IsEmpty(userId,
                nameof(userId));

            // Uses the same Id and UserId filter as DeleteMatter, but runs against the local
            // database through the cached access object.
            GetIDbAccess(userId).Delete(
                FilterByIdAndUserId(id, userId)
                );
        }

        /// <summary>
        /// Bulk insert <paramref name="objectsToCache"/> list.
        /// </summary>
        public void BulkInsertObjectsInLocalDb<T>(string userId, List<T> objectsToCache)
        {
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsEmpty(objectsToCache, nameof(objectsToCache));

            // Each object is turned into a column-to-value dictionary through AsDictionary. The
            // cast throws InvalidCastException if that call returns any other IDictionary type.
            var dbList = new List<Dictionary<string, object>>();
            foreach (var o in objectsToCache)
            {
                dbList.Add((Dictionary<string, object>)o.AsDictionary());
            }
            // A fresh IDbAccess is created for typeof(T) on every call instead of using the cached
            // one. The cached one is bound to InternalMatter, and T may be another type.
            DbAccessFactory
                .Create(
                    _configuration,
                    typeof(T), userId, true, false, false)
                .BulkInsert(dbList);
        }

        /// <summary>
        /// Builds two equality constraints, using nameof so the column names follow any renaming of
        /// the InternalMatter properties.
        /// </summary>
        private static List<DbConstraint> FilterByIdAndUserId(
            string id,
            string userId)
        {
            return new List<DbConstraint>() {
                        new DbConstraint() {
                            Name = nameof(InternalMatter.Id),
                            Value  = id,
                            Operator =  DbConstraint.OperatorEqual
                        },
                        new DbConstraint() {
                            Name = nameof(InternalMatter.UserId),
                            Value  = userId,
                            Operator =  DbConstraint.OperatorEqual
                        }
                    };
        }

        private static List<DbConstraint> FilterByUserId(
            string userId)
        {
            return new List<DbConstraint>() {
                        new DbConstraint() {
                            Name = nameof(InternalMatter.UserId),
                            Value  = userId,
                            Operator =  DbConstraint.OperatorEqual
                        }
                    };
        }

        /// <summary>
        /// Rebuilds the access object only on the first call or when the user changes. For example,
        /// calls for users "a", "a", "b", "a" create three instances and reuse one once.
        /// </summary>
        private IDbAccess GetIDbAccess(
            string userId)
        {
            if (_iDbAccess == null || _iDbAccessUserId != userId)
            {
                // The id is recorded before the factory call. If Create throws, the old access
                // object stays cached under the new id.
                _iDbAccessUserId = userId;
                _iDbAccess = DbAccessFactory
                    .Create(_configuration,
                        typeof(InternalMatter),
                        userId, true, false, false);
            }

            return _iDbAccess;
        }
    }


}
