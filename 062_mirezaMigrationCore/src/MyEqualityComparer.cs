/*
 * Equality comparer that tests equality with a supplied delegate but hashes with each object's own
 * GetHashCode, so hash-based callers reach the delegate only when those hashes match.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class MyEqualityComparer<T> : IEqualityComparer<T>
    {
        public MyEqualityComparer(Func<T, T, bool> cmp)
        {
            this.cmp = cmp;
        }
        public bool Equals(T x, T y)
        {
            return cmp(x, y);
        }

        public int GetHashCode(T obj)
        {
            return obj.GetHashCode();
        }

        public Func<T, T, bool> cmp { get; set; }
    }
}
