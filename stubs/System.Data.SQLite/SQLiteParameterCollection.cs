// Stand-in for System.Data.SQLite: the command's parameter list.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace System.Data.SQLite
{
    public class SQLiteParameterCollection : DbParameterCollection
    {
        private readonly List<SQLiteParameter> _items = new List<SQLiteParameter>();

        internal IEnumerable<SQLiteParameter> Items => _items;

        private static SQLiteParameter Cast(object value)
        {
            if (value is SQLiteParameter p)
                return p;
            if (value is IDataParameter d)
                return new SQLiteParameter(d.ParameterName, d.Value) { DbType = d.DbType, Direction = d.Direction, SourceColumn = d.SourceColumn };
            throw new InvalidCastException("Only SQLiteParameter objects can be added.");
        }

        public SQLiteParameter Add(string parameterName, DbType dbType)
        {
            var p = new SQLiteParameter(parameterName, dbType);
            _items.Add(p);
            return p;
        }

        public SQLiteParameter AddWithValue(string parameterName, object value)
        {
            var p = new SQLiteParameter(parameterName, value);
            _items.Add(p);
            return p;
        }

        public override int Add(object value)
        {
            _items.Add(Cast(value));
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var v in values)
                Add(v);
        }

        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => value is SQLiteParameter p && _items.Contains(p);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override int Count => _items.Count;
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => value is SQLiteParameter p ? _items.IndexOf(p) : -1;

        public override int IndexOf(string parameterName) =>
            _items.FindIndex(p => string.Equals(Trim(p.ParameterName), Trim(parameterName), StringComparison.OrdinalIgnoreCase));

        public override void Insert(int index, object value) => _items.Insert(index, Cast(value));
        public override bool IsFixedSize => false;
        public override bool IsReadOnly => false;
        public override bool IsSynchronized => false;
        public override void Remove(object value) => _items.Remove(Cast(value));
        public override void RemoveAt(int index) => _items.RemoveAt(index);

        public override void RemoveAt(string parameterName)
        {
            var i = IndexOf(parameterName);
            if (i >= 0)
                _items.RemoveAt(i);
        }

        public override object SyncRoot => ((ICollection)_items).SyncRoot;

        protected override DbParameter GetParameter(int index) => _items[index];

        protected override DbParameter GetParameter(string parameterName)
        {
            var i = IndexOf(parameterName);
            return i >= 0 ? _items[i] : null;
        }

        protected override void SetParameter(int index, DbParameter value) => _items[index] = Cast(value);

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            var i = IndexOf(parameterName);
            if (i >= 0)
                _items[i] = Cast(value);
            else
                _items.Add(Cast(value));
        }

        public new SQLiteParameter this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public new SQLiteParameter this[string parameterName]
        {
            get => (SQLiteParameter)GetParameter(parameterName);
            set => SetParameter(parameterName, value);
        }

        private static string Trim(string name) => (name ?? string.Empty).TrimStart('@', ':', '$');
    }
}
