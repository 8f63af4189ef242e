/*
 * An instance wrapper over the static DbAccessFactory, so code holding an IDbAccessCreator gets
 * the same cached access objects; the overload without userId uses the shared user key.
 */
using System;
using mireza.Common;
using mireza.Migration.Core.Interfaces;

namespace mireza.Migration.Core
{
    public class DbAccessCreator : IDbAccessCreator
    {
        public DbAccessCreator()
        {
        }

        public IDbAccess Create(Configuration configuration, Type type, bool inheritedMembers, bool forceSqlServer = false)
        {
            return DbAccessFactory.Create(configuration, type, inheritedMembers,
                forceSqlServer);
        }

        /// <summary>
        /// Relies on the factory's default useCache of true.
        /// </summary>
        public IDbAccess Create(Configuration configuration, Type type, string userId, bool inheritedMembers, bool forceSqlServer = false)
        {
            return DbAccessFactory.Create(configuration, type, userId, inheritedMembers,
                forceSqlServer);
        }
    }
}
