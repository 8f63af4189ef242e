namespace mireza.Common
{
    /// <summary>
    /// Equality of NameValueStringPair by name and value, optionally ignoring case; two nulls are
    /// equal. Written by data for 060 ReadinessScanner (set comparison of setting lists).
    /// </summary>
    public class NameValueStringPairComparer : IEqualityComparer<NameValueStringPair>
    {
        private readonly StringComparer _comparer;

        public NameValueStringPairComparer(bool ignoreCase)
        {
            _comparer = ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
        }

        public bool Equals(NameValueStringPair x, NameValueStringPair y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return _comparer.Equals(x.Name ?? string.Empty, y.Name ?? string.Empty)
                && _comparer.Equals(x.Value ?? string.Empty, y.Value ?? string.Empty);
        }

        public int GetHashCode(NameValueStringPair obj)
        {
            if (obj == null)
            {
                return 0;
            }

            unchecked
            {
                return (_comparer.GetHashCode(obj.Name ?? string.Empty) * 397) ^ _comparer.GetHashCode(obj.Value ?? string.Empty);
            }
        }
    }
}
