/*
 * Contract for table-backed storage. It reads rows as TableEntry arrays or typed objects, saves,
 * increments, bulk-updates and deletes records, and manages the schema and the backing file. The
 * query overloads differ mainly in how constraints are passed: column and value string pairs,
 * dictionaries, key/value lists or DbConstraint lists. GetCmtDbType reports which CmtDbType an
 * implementation targets. GetConnection exposes the IDbConnection that the connection-taking Save
 * overloads can be given.
 */
using mireza.Common.Database;
using System.Collections.Generic;
using System.Data;

namespace mireza.Common {
  public interface IDbAccess {
    bool DoExistingTablesHaveData();
    IDbConnection GetConnection();
    void Clear();
    bool Delete(string value);
    bool Delete(List<DbConstraint> constraints);
    void DeleteBackingFile();
    TableEntry[] GetEntries(string name, string messageSize, string value);
    TableEntry[] GetEntries(string name, string value, string name2, string value2);
    TableEntry[] GetEntriesOrdered(Dictionary<string, object> constraints, string orderBy);
    TableEntry[] GetAllEntries();
    TableEntry[] GetEntries(string name, string value);
    /// <summary>
    /// The Not and Or variants take the same column and value pairs as GetEntries but are named for
    /// negated or OR-joined matching.
    /// </summary>
    TableEntry[] GetEntriesNot(string name, string value, string name2, string value2, string name3, string value3);
    TableEntry[] GetEntriesNot(string name, string value, List<NameValueStringPair> values);
    TableEntry[] GetEntriesOr(string name, string value, string name2, string value2, string name3, string value3);
    TableEntry[] GetEntries(Dictionary<string, object> constraints, bool distinct);
    /// <summary>
    /// T must have a parameterless constructor (where T : new()). Constraints and paging default to
    /// null, useOrOperator to false and commandTimeout to -1. The three GetObjects overloads share
    /// these defaults and differ only in the constraint collection type.
    /// </summary>
    List<T> GetObjects<T>(Dictionary<string, object> constraints = null, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where T : new();
    List<T> GetObjects<T>(List<KeyValuePair<string, object>> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where T : new();
    List<T> GetObjects<T>(List<DbConstraint> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where T : new();
    PartialMailEntry GetPartialMailEntry(string id);
    bool Load(object obj, string value);
    object LoadSingleValue(string name, object obj);
    void Recreate();
    void CheckSchema();
    bool Exists(object obj);
    int Count(List<DbConstraint> constraints);
    /// <summary>
    /// connection is optional and defaults to null. The second overload adds an allowUpdate flag
    /// ahead of it.
    /// </summary>
    bool Save(object obj, IDbConnection connection = null);
    bool Save(object obj, bool allowUpdate, IDbConnection connection = null);
    void Increment(object obj, string name);
    void Increment(object obj, Dictionary<string, long> values);
    void SaveSingleObject(object obj, Dictionary<string, object> values);
    void SaveSingleObject(object obj, string name, object value);
    /// <summary>
    /// field and value both default to null.
    /// </summary>
    void BulkUpdate(Dictionary<string, object> valuesToSet, string field = null, string value = null);
    void BulkUpdate(Dictionary<string, Dictionary<string, object>> objects, string field);
    void BulkInsert(List<string> ids, Dictionary<string, object> values, object defaultValuesObject);
    void BulkInsert(List<Dictionary<string, object>> objects);
    /// <summary>
    /// Takes raw query text with named parameters in a dictionary and returns a single value typed
    /// as V.
    /// </summary>
    V ExecuteSingleCustomQuery<V>(string query, Dictionary<string, object> parameters);

    CmtDbType GetCmtDbType();
    /// <summary>
    /// Same parameter sets and defaults as the GetObjects overloads, but typed as
    /// IEnumerable&lt;T&gt; instead of List&lt;T&gt;.
    /// </summary>
    IEnumerable<T> GetObjectsDeferred<T>(Dictionary<string, object> constraints = null, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where T: new();
    IEnumerable<T> GetObjectsDeferred<T>(List<KeyValuePair<string, object>> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where T: new();
    IEnumerable<T> GetObjectsDeferred<T>(List<DbConstraint> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where T: new();
  }
}
