/// <summary>
/// Untyped forward cursor that is advanced by MoveNext, read through an object-returning Current,
/// and reset with Reset.
/// </summary>
internal interface ICursor
{
    bool MoveNext();

    object Current();

    void Reset();
}
