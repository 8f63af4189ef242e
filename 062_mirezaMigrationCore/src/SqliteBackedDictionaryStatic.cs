/*
 * Same shape as SqliteBackedDictionary but with InternalBinaryValueStatic storage. The name-only
 * constructor calls the base's own overload directly, and no overload generates a name.
 */
namespace mireza.Migration.Core
{
    public class SqliteBackedDictionaryStatic<TValue> : GenericSqliteBackedDictionary<InternalBinaryValueStatic, TValue>
    {
        public SqliteBackedDictionaryStatic(Configuration config, string userId, string name, bool caseInsensitive = false) :
            base(config, userId, name, caseInsensitive)
        { }

        public SqliteBackedDictionaryStatic(Configuration config, string name, bool caseInsensitive = false) :
            base(config, name, caseInsensitive)
        { }
    }


}
