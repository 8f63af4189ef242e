/*
 * Specializes GenericSqliteBackedDictionary with InternalBinaryValue storage. The shorter
 * constructors chain to the full one. Without a user id, null is passed; without a name, a new
 * Guid string is used, so each such instance gets a distinct name.
 */
using System;

namespace mireza.Migration.Core
{
    public class SqliteBackedDictionary<TValue> : GenericSqliteBackedDictionary<InternalBinaryValue, TValue>
    {
        public SqliteBackedDictionary(Configuration config, string userId, string name, bool caseInsensitive = false) :
            base(config, userId, name, caseInsensitive)
        { }

        public SqliteBackedDictionary(Configuration config, string name, bool caseInsensitive = false) :
            this(config, userId: null, name: name, caseInsensitive: caseInsensitive)
        { }

        public SqliteBackedDictionary(Configuration config, bool caseInsensitive = false) :
            this(config, userId: null, name: Guid.NewGuid().ToString(), caseInsensitive: caseInsensitive)
        { }
    }
}
