/// <summary>
/// Identifies an item by an integer id plus a fixed revision; equality, hashing and text form use
/// only the id, so keys 5/1 and 5/2 compare equal.
/// </summary>
internal sealed class VersionedKey
{
    private int _id;
    private readonly int _revision;

    public VersionedKey(int id, int revision)
    {
        SetId(id);
        _revision = revision;
    }

    public int GetId()
    {
        return _id;
    }

    /// <summary>
    /// The hash code follows the id, so changing it while the key is in a hash set or dictionary
    /// leaves it filed under its old hash.
    /// </summary>
    public void SetId(int id)
    {
        _id = id;
    }

    public int GetRevision()
    {
        return _revision;
    }

    public override bool Equals(object obj)
    {
        VersionedKey other = obj as VersionedKey;
        if (other == null)
        {
            return false;
        }
        return IsSameAs(other);
    }

    public bool IsSameAs(VersionedKey other)
    {
        return other.GetId() == GetId();
    }

    public static bool operator ==(VersionedKey left, VersionedKey right)
    {
        // Two null references compare equal, and a null never equals a non-null key.
        if (ReferenceEquals(left, null))
        {
            return ReferenceEquals(right, null);
        }
        if (ReferenceEquals(right, null))
        {
            return false;
        }
        return left.IsSameAs(right);
    }

    public static bool operator !=(VersionedKey left, VersionedKey right)
    {
        return !(left == right);
    }

    public override int GetHashCode()
    {
        return GetId().GetHashCode();
    }

    public override string ToString()
    {
        return GetId().ToString();
    }
}
