/*
 * Equality comparer that treats two principals as equal when their Id values match, hashing the Id
 * through the default object comparer.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Compares directory principals by their id
    /// </summary>
    internal sealed class ActiveDirectoryPrincipalComparer : IEqualityComparer<ActiveDirectoryPrincipal>
    {
        public bool Equals(ActiveDirectoryPrincipal x, ActiveDirectoryPrincipal y)
        {
            return x.Id == y.Id;
        }

        public int GetHashCode(ActiveDirectoryPrincipal obj)
        {
            // A null Id hashes to zero.
            return EqualityComparer<object>.Default.GetHashCode(obj.Id);
        }
    }
}
