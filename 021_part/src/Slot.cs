/// <summary>
/// Holds a changeable index and a fixed capacity. Equality, hashing and text all use only the
/// index, so two slots with the same index but different capacities compare equal.
/// </summary>
internal sealed class Slot
{
    private int index;
    private readonly int capacity;

    public Slot(int index, int capacity)
    {
        SetIndex(index);
        this.capacity = capacity;
    }

    public int GetIndex()
    {
        return index;
    }

    public void SetIndex(int index)
    {
        this.index = index;
    }

    public int GetCapacity()
    {
        return capacity;
    }

    public override bool Equals(object other)
    {
        Slot slot = other as Slot;
        if (slot == null)
        {
            return false;
        }
        return IsEqualTo(slot);
    }

    public bool IsEqualTo(Slot other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        return other.GetIndex() == GetIndex();
    }

    public static bool operator ==(Slot left, Slot right)
    {
        // Two nulls, or the same instance, are equal. A null left with a non-null right is
        // unequal, and a null right is rejected inside IsEqualTo.
        if (ReferenceEquals(left, right))
        {
            return true;
        }
        if (ReferenceEquals(left, null))
        {
            return false;
        }
        return left.IsEqualTo(right);
    }

    public static bool operator !=(Slot left, Slot right)
    {
        return !(left == right);
    }

    public override int GetHashCode()
    {
        // Uses only the index, matching Equals, so this value changes after SetIndex.
        return GetIndex().GetHashCode();
    }

    public override string ToString()
    {
        return GetIndex().ToString();
    }
}
