namespace mireza.Migration.Core.Windows
{
    /// <summary>
    /// Two principals are the same when their ids (SIDs or account names) match, ignoring case.
    /// </summary>
    public class PrincipalEqualityComparer : IEqualityComparer<ActiveDirectoryPrincipal>
    {
        public bool Equals(ActiveDirectoryPrincipal x, ActiveDirectoryPrincipal y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return string.Equals(x.Id, y.Id, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(ActiveDirectoryPrincipal obj)
        {
            return obj?.Id == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Id);
        }
    }
}
