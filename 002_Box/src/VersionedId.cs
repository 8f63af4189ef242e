/// <summary>
/// Holds a mutable id with a fixed revision and bases equality, hashing and text on the current id
/// alone, so instances with the same id but different revisions compare equal.
/// </summary>
sealed class VersionedId
{
    private int currentId;
    private readonly int revision;

    public VersionedId(int id, int revision)
    {
        this.SetCurrentId(id);
        this.revision = revision;
    }

    public int GetCurrentId()
    {
        return currentId;
    }

    public void SetCurrentId(int id)
    {
        this.currentId = id;
    }

    public int GetRevision()
    {
        return this.revision;
    }

    public override bool Equals(object obj)
    {
        // A null or non-VersionedId argument becomes null here and yields false.
        var other = obj as VersionedId;
        if (other == null)
        {
            return false;
        }

        return this.IsSameId(other);
    }

    /// <summary>
    /// The argument must be non-null, and revision is ignored.
    /// </summary>
    public bool IsSameId(VersionedId other)
    {
        return other.GetCurrentId() == this.GetCurrentId();
    }

    public static bool operator ==(VersionedId left, VersionedId right)
    {
        // ReferenceEquals avoids re-entering this operator. Two nulls are equal, and one null is
        // unequal.
        if (ReferenceEquals(left, right))
        {
            return true;
        }

        if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
        {
            return false;
        }

        return left.IsSameId(right);
    }

    public static bool operator !=(VersionedId left, VersionedId right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Follows the current id, so the hash changes after SetCurrentId.
    /// </summary>
    public override int GetHashCode()
    {
        return this.GetCurrentId().GetHashCode();
    }

    public override string ToString()
    {
        return this.GetCurrentId().ToString();
    }
}
