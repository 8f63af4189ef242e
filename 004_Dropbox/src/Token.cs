/// <summary>
/// Holds a changeable integer value and a fixed tag; equality, hashing and text use only the value,
/// so tokens with equal values but different tags compare equal.
/// </summary>
internal sealed class Token
{
    private int value;
    private readonly int tag;

    public Token(int value, int tag)
    {
        SetValue(value);
        this.tag = tag;
    }

    public int GetValue()
    {
        return value;
    }

    public void SetValue(int value)
    {
        this.value = value;
    }

    public int GetTag()
    {
        return tag;
    }

    public override bool Equals(object obj)
    {
        var other = obj as Token;
        if (other == null)
        {
            return false;
        }

        return HasSameValue(other);
    }

    public bool HasSameValue(Token other)
    {
        // A null argument gives false rather than throwing, so == can pass a null right operand
        // straight through.
        return !ReferenceEquals(other, null) && other.GetValue() == GetValue();
    }

    public static bool operator == (Token obj, Token other)
    {
        // Two null operands are equal here, so past this check a null left operand means only one
        // side is null.
        if (ReferenceEquals(obj, other))
        {
            return true;
        }

        if (ReferenceEquals(obj, null))
        {
            return false;
        }

        return obj.HasSameValue(other);
    }

    public static bool operator != (Token obj, Token other)
    {
        return !(obj == other);
    }

    public override int GetHashCode()
    {
        // The hash follows the changeable value, so a token's value must not change while it sits
        // in a hash-based collection.
        return GetValue().GetHashCode();
    }

    public override string ToString()
    {
        return GetValue().ToString();
    }
}
