/// <summary>
/// Mutable pair of int start and end bounds; as a struct it is copied on every assignment or pass
/// by value.
/// </summary>
internal struct RangeBounds
{
    public int RangeStart;
    public int RangeEnd;
}
