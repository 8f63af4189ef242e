/// <summary>
/// Stores a mutable integer value with a limit fixed at construction, and bases equality, the ==
/// and != operators, hashing and text output on the current value alone, so markers with different
/// limits compare equal whenever their values match.
/// </summary>
internal sealed class Marker
{
    private int currentValue;
    private readonly int limit;

    public Marker(int value, int limit)
    {
        SetCurrentValue(value);
        this.limit = limit;
    }

    public int GetCurrentValue()
    {
        return currentValue;
    }

    public void SetCurrentValue(int value)
    {
        currentValue = value;
    }

    public int GetLimit()
    {
        return limit;
    }

    public override bool Equals(object obj)
    {
        Marker other = obj as Marker;
        if ((object)other == null)
        {
            return false;
        }
        return IsSameAs(other);
    }

    public bool IsSameAs(Marker other)
    {
        // Only the current values are compared, and the limit is ignored; a null argument throws
        // here, so the callers check for null before calling.
        return other.GetCurrentValue() == GetCurrentValue();
    }

    public static bool operator ==(Marker left, Marker right)
    {
        // This is also true when both sides are null.
        if (ReferenceEquals(left, right))
        {
            return true;
        }
        if ((object)left == null || (object)right == null)
        {
            return false;
        }
        return left.IsSameAs(right);
    }

    public static bool operator !=(Marker left, Marker right)
    {
        return !(left == right);
    }

    public override int GetHashCode()
    {
        return GetCurrentValue().GetHashCode();
    }

    public override string ToString()
    {
        return GetCurrentValue().ToString();
    }
}
