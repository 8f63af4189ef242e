/*
 * Contract for table-level data access: reading rows as TableEntry arrays or as typed objects
 * built with new(), saving, incrementing and bulk-changing rows, deleting by value or constraint,
 * and managing the schema and backing file. Filters arrive in several shapes (single name/value
 * pairs, dictionaries, key/value lists, NameValueStringPair lists and DbConstraint lists), so
 * callers pass whichever they hold. GetCmtDbType reports which engine sits behind it.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Common.Database;
using System.Collections.Generic;
using System.Data;

namespace mireza.Common
{
    public interface IDbAccess
    {
        bool DoExistingTablesHaveData();
        IDbConnection GetConnection();
        void Clear();
        bool Delete(string value);
        bool Delete(List<Database.DbConstraint> constraints);
        void BulkDelete(IEnumerable<Database.DbConstraint> constraints, IEnumerable<string> ids, int batchSize = 1000);
        void DeleteBackingFile();
        TableEntry[] GetEntries(string name, string messageSize, string value);
        TableEntry[] GetEntries(string name, string value, string name2, string value2);
        TableEntry[] GetEntriesOrdered(Dictionary<string, object> constraints, string orderBy);
        TableEntry[] GetEntriesOrdered<TO>(Dictionary<string, object> constraints, List<SortColumn> sortColumns);
        TableEntry[] GetAllEntries();
        /// <summary>
        /// The rows a caller-written query returns, read into T like GetObjects does; each
        /// parameter is bound by its name.
        /// </summary>
        List<T> GetObjectsByCustomQuery<T>(string query, Dictionary<string, object> parameters) where T : new();
        TableEntry[] GetEntries(string name, string value);
        /// <summary>
        /// Takes the same three name/value pairs that GET_ENTRIES_BY_PARAMETERS_NOT_QUERY has
        /// placeholders for; the next overload gives the last two as a list instead.
        /// </summary>
        TableEntry[] GetEntriesNot(string name, string value, string name2, string value2, string name3, string value3);
        TableEntry[] GetEntriesNot(string name, string value, List<NameValueStringPair> values);
        TableEntry[] GetEntriesOr(string name, string value, string name2, string value2, string name3, string value3);
        TableEntry[] GetEntries(Dictionary<string, object> constraints, bool distinct = false);
        /// <summary>
        /// The three GetObjects overloads differ only in how constraints are passed: a dictionary
        /// that may be omitted, a list of pairs which, unlike the dictionary, can repeat a name, or
        /// DbConstraint objects; paging, useOrOperator and commandTimeout are shared options.
        /// </summary>
        List<T> GetObjects<T>(Dictionary<string, object> constraints = null, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1)
            where T : new();
        List<T> GetObjects<T>(List<KeyValuePair<string, object>> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1)
            where T : new();
        List<T> GetObjects<T>(List<Database.DbConstraint> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1)
            where T : new();
        PartialMailEntry GetPartialMailEntry(string id);
        bool Load(object obj, string value);
        bool LoadExplicit(object obj, string value);
        object LoadSingleValue(string name, object obj);
        void Recreate();
        void CheckSchema();
        bool Exists(object obj);
        int Count(List<Database.DbConstraint> constraints);
        /// <summary>
        /// Both Save overloads accept an optional IDbConnection, null by default, so a caller can
        /// pass a connection it already holds; the second adds the allowUpdate flag.
        /// </summary>
        bool Save(object obj, IDbConnection connection = null);
        bool Save(object obj, bool allowUpdate, IDbConnection connection = null);
        void Increment(object obj, string name);
        void Increment(object obj, Dictionary<string, long> values);
        void SaveSingleObject(object obj, Dictionary<string, object> values);
        void SaveSingleObject(object obj, string name, object value);
        void BulkUpdate(Dictionary<string, object> valuesToSet, string field = null, string value = null);
        /// <summary>
        /// This form takes a map from each key to its own column-value map, plus the field name
        /// those keys refer to.
        /// </summary>
        void BulkUpdate(Dictionary<string, Dictionary<string, object>> objects, string field);
        /// <summary>
        /// Takes either ids with one shared value map and a defaults object, or a list of separate
        /// column maps, one per row.
        /// </summary>
        void BulkInsert(List<string> ids, Dictionary<string, object> values, object defaultValuesObject);
        void BulkInsert(List<Dictionary<string, object>> objects);
        /// <summary>
        /// One runner returns a single value typed V, the other a name-to-value dictionary; only
        /// the dictionary form may omit parameters.
        /// </summary>
        V ExecuteSingleCustomQuery<V>(string query, Dictionary<string, object> parameters);
        Dictionary<string, object> ExecuteCustomQuery(string query, Dictionary<string, object> parameters = null);
        CmtDbType GetCmtDbType();
        /// <summary>
        /// Counterparts of the three GetObjects overloads with identical parameters, returning
        /// IEnumerable&lt;T&gt; instead of List&lt;T&gt;.
        /// </summary>
        IEnumerable<T> GetObjectsDeferred<T>(Dictionary<string, object> constraints = null, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where T : new();
        IEnumerable<T> GetObjectsDeferred<T>(List<KeyValuePair<string, object>> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where T : new();
        IEnumerable<T> GetObjectsDeferred<T>(List<Database.DbConstraint> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where T : new();
    }
}
