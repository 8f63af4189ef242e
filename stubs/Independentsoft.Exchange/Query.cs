// Stand-in for Independentsoft.Exchange (EWS client): restrictions, views and shapes of finds.
// Restrictions are evaluated by the stand-in store against the stored items.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Independentsoft.Exchange
{
    public enum FolderQueryTraversal { Shallow, Deep, SoftDeleted }
    public enum ItemQueryTraversal { Shallow, SoftDeleted, Associated }
    public enum IndexBasePoint { Beginning, End }
    public enum ShapeType { IdOnly, Default, AllProperties }
    public enum ContainmentMode { FullString, Prefixed, Substring, PrefixOnWords, ExactPhrase }
    public enum ContainmentComparison { Exact, IgnoreCase, IgnoreNonSpacingCharacters, Loose, IgnoreCaseAndNonSpacingCharacters }

    public abstract class Restriction
    {
        internal abstract bool Matches(Func<PropertyPath, object> value);

        internal static int Compare(object actual, object expected)
        {
            if (actual == null) return expected == null ? 0 : -1;
            if (expected == null) return 1;
            if (expected is DateTime de)
            {
                DateTime da = actual is DateTime d ? d : DateTime.Parse(actual.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                return da.ToUniversalTime().CompareTo(de.ToUniversalTime());
            }
            if (expected is IConvertible && !(expected is string) && double.TryParse(Members.Text(actual), NumberStyles.Any, CultureInfo.InvariantCulture, out var na))
                return na.CompareTo(Convert.ToDouble(expected, CultureInfo.InvariantCulture));
            return string.Compare(Members.Text(actual), Members.Text(expected), StringComparison.OrdinalIgnoreCase);
        }
    }

    public abstract class ComparisonRestriction : Restriction
    {
        protected ComparisonRestriction(PropertyPath propertyPath, object value) { PropertyPath = propertyPath; Value = value; }
        public PropertyPath PropertyPath { get; set; }
        public object Value { get; set; }
    }

    public class IsEqualTo : ComparisonRestriction
    {
        public IsEqualTo(PropertyPath propertyPath, object value) : base(propertyPath, value) { }
        internal override bool Matches(Func<PropertyPath, object> v) => Compare(v(PropertyPath), Value) == 0;
    }

    public class IsNotEqualTo : ComparisonRestriction
    {
        public IsNotEqualTo(PropertyPath propertyPath, object value) : base(propertyPath, value) { }
        internal override bool Matches(Func<PropertyPath, object> v) => Compare(v(PropertyPath), Value) != 0;
    }

    public class IsGreaterThan : ComparisonRestriction
    {
        public IsGreaterThan(PropertyPath propertyPath, object value) : base(propertyPath, value) { }
        internal override bool Matches(Func<PropertyPath, object> v) => v(PropertyPath) != null && Compare(v(PropertyPath), Value) > 0;
    }

    public class IsGreaterThanOrEqualTo : ComparisonRestriction
    {
        public IsGreaterThanOrEqualTo(PropertyPath propertyPath, object value) : base(propertyPath, value) { }
        internal override bool Matches(Func<PropertyPath, object> v) => v(PropertyPath) != null && Compare(v(PropertyPath), Value) >= 0;
    }

    public class IsLessThan : ComparisonRestriction
    {
        public IsLessThan(PropertyPath propertyPath, object value) : base(propertyPath, value) { }
        internal override bool Matches(Func<PropertyPath, object> v) => v(PropertyPath) != null && Compare(v(PropertyPath), Value) < 0;
    }

    public class IsLessThanOrEqualTo : ComparisonRestriction
    {
        public IsLessThanOrEqualTo(PropertyPath propertyPath, object value) : base(propertyPath, value) { }
        internal override bool Matches(Func<PropertyPath, object> v) => v(PropertyPath) != null && Compare(v(PropertyPath), Value) <= 0;
    }

    public class Contains : Restriction
    {
        public Contains(PropertyPath propertyPath, string value) { PropertyPath = propertyPath; Value = value; }
        public Contains(PropertyPath propertyPath, string value, ContainmentMode mode, ContainmentComparison comparison) : this(propertyPath, value) { Mode = mode; Comparison = comparison; }
        public PropertyPath PropertyPath { get; set; }
        public string Value { get; set; }
        public ContainmentMode Mode { get; set; } = ContainmentMode.Substring;
        public ContainmentComparison Comparison { get; set; } = ContainmentComparison.IgnoreCase;
        internal override bool Matches(Func<PropertyPath, object> v)
        {
            var text = Members.Text(v(PropertyPath));
            if (text == null || Value == null) return false;
            var cmp = Comparison == ContainmentComparison.Exact ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            switch (Mode)
            {
                case ContainmentMode.FullString: return string.Equals(text, Value, cmp);
                case ContainmentMode.Prefixed: return text.StartsWith(Value, cmp);
                default: return text.IndexOf(Value, cmp) >= 0;
            }
        }
    }

    public class Exists : Restriction
    {
        public Exists(PropertyPath propertyPath) { PropertyPath = propertyPath; }
        public PropertyPath PropertyPath { get; set; }
        internal override bool Matches(Func<PropertyPath, object> v) => v(PropertyPath) != null;
    }

    public class And : Restriction
    {
        public And(params Restriction[] restrictions) { Restrictions = restrictions.ToList(); }
        public IList<Restriction> Restrictions { get; set; }
        internal override bool Matches(Func<PropertyPath, object> v) => Restrictions.All(r => r.Matches(v));
    }

    public class Or : Restriction
    {
        public Or(params Restriction[] restrictions) { Restrictions = restrictions.ToList(); }
        public IList<Restriction> Restrictions { get; set; }
        internal override bool Matches(Func<PropertyPath, object> v) => Restrictions.Any(r => r.Matches(v));
    }

    public class Not : Restriction
    {
        public Not(Restriction restriction) { Restriction = restriction; }
        public Restriction Restriction { get; set; }
        internal override bool Matches(Func<PropertyPath, object> v) => !Restriction.Matches(v);
    }

    public abstract class View
    {
        public int MaxEntriesReturned { get; set; } = int.MaxValue;
        internal abstract int Start(int total);
    }

    public abstract class PageView : View { }

    public class IndexedPageView : PageView
    {
        public IndexedPageView() { }
        public IndexedPageView(int offset) { Offset = offset; }
        public IndexedPageView(int offset, IndexBasePoint basePoint) { Offset = offset; BasePoint = basePoint; }
        public IndexedPageView(int offset, IndexBasePoint basePoint, int maxEntriesReturned) : this(offset, basePoint) { MaxEntriesReturned = maxEntriesReturned; }
        public int Offset { get; set; }
        public IndexBasePoint BasePoint { get; set; } = IndexBasePoint.Beginning;
        internal override int Start(int total) => BasePoint == IndexBasePoint.Beginning ? Offset : Math.Max(0, total - Offset - Math.Min(MaxEntriesReturned, total));
    }

    public class CalendarView : View
    {
        public CalendarView(DateTime startDate, DateTime endDate) { StartDate = startDate; EndDate = endDate; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        internal override int Start(int total) => 0;
    }

    public class ItemShape
    {
        public ItemShape() { }
        public ItemShape(ShapeType shapeType) { ShapeType = shapeType; }
        public ItemShape(IList<PropertyPath> propertyPaths) { ShapeType = ShapeType.IdOnly; PropertyPaths = new List<PropertyPath>(propertyPaths); }
        public ItemShape(ShapeType shapeType, IList<PropertyPath> propertyPaths) { ShapeType = shapeType; PropertyPaths = new List<PropertyPath>(propertyPaths); }
        public ShapeType ShapeType { get; set; } = ShapeType.Default;
        public IList<PropertyPath> PropertyPaths { get; set; } = new List<PropertyPath>();
        public bool IncludeMimeContent { get; set; }
        public BodyType BodyType { get; set; } = BodyType.Best;
    }

    public class FolderShape
    {
        public FolderShape() { }
        public FolderShape(ShapeType shapeType) { ShapeType = shapeType; }
        public FolderShape(IList<PropertyPath> propertyPaths) { ShapeType = ShapeType.IdOnly; PropertyPaths = new List<PropertyPath>(propertyPaths); }
        public ShapeType ShapeType { get; set; } = ShapeType.Default;
        public IList<PropertyPath> PropertyPaths { get; set; } = new List<PropertyPath>();
    }

    /// <summary>An AQS query; the stand-in matches its words against subject and body.</summary>
    public class QueryString
    {
        public QueryString() { }
        public QueryString(string query) { Query = query; }
        public string Query { get; set; }
        public bool ResetCache { get; set; }
        public bool ReturnHighlightTerms { get; set; }
    }
}
