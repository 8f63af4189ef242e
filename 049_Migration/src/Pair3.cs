/// <summary>
/// Two values kept together (e.g. a comment author and that author's comments, ImportDocumentsMigrator).
/// </summary>
internal sealed class Pair3<T0, T1>
{
    private readonly T0 _first;
    private readonly T1 _second;

    public Pair3(T0 first, T1 second)
    {
        _first = first;
        _second = second;
    }

    public T0 GetFirst() => _first;

    public T1 GetSecond() => _second;
}
