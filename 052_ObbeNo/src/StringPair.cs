/// <summary>
/// Mutable value type holding two strings, reached only through getter and setter methods. The
/// constructor assigns both fields before calling its setters, as a struct constructor requires.
/// </summary>
internal struct StringPair
{
    private string _first;
    private string _second;

    public StringPair(string first, string second)
    {
        _first = null;
        _second = null;
        SetFirst(first);
        SetSecond(second);
    }

    public readonly string GetFirst()
    {
        return _first;
    }

    public void SetFirst(string value)
    {
        _first = value;
    }

    public readonly string GetSecond()
    {
        return _second;
    }

    public void SetSecond(string value)
    {
        _second = value;
    }
}
