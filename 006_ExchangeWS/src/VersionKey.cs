/// <summary>
/// Holds a changeable primary value and a fixed secondary value; Equals, ==, != and the hash code
/// use only the primary value, so keys that differ just in the secondary value count as equal.
/// </summary>
internal sealed class VersionKey
{
  private int primaryValue;
  private readonly int secondaryValue;

  public VersionKey(int primary, int secondary)
  {
    SetPrimaryValue(primary);
    secondaryValue = secondary;
  }

  public int GetPrimaryValue()
  {
    return primaryValue;
  }

  public void SetPrimaryValue(int primary)
  {
    primaryValue = primary;
  }

  public int GetSecondaryValue()
  {
    return secondaryValue;
  }

  public override bool Equals(object obj)
  {
    // If parameter cannot be cast to VersionKey return false:
    VersionKey p = obj as VersionKey;
    if ((object)p == null)
    {
      return false;
    }

    // Return true if the primary values match:
    return HasSamePrimaryValue(p);
  }

  public bool HasSamePrimaryValue(VersionKey p)
  {
    // A null key gives false instead of throwing.
    return (object)p != null && p.GetPrimaryValue() == GetPrimaryValue();
  }
  public static bool operator ==(VersionKey a, VersionKey b)
  {
    // Two nulls are equal, but a null left side with a non-null right side is not.
    if ((object)a == null)
    {
      return (object)b == null;
    }
    return a.HasSamePrimaryValue(b);
  }
  public static bool operator !=(VersionKey a, VersionKey b)
  {
    return !(a == b);
  }

  public override int GetHashCode()
  {
    // Hashes only the primary value to agree with Equals, so keys (3,1) and (3,9) share a hash.
    return GetPrimaryValue().GetHashCode();
  }


  public override string ToString()
  {
    return GetPrimaryValue().ToString();
  }
}
