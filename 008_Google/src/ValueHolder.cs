/// <summary>
/// Holds a pair of string values.
/// </summary>
internal sealed class ValueHolder
{
    /// <summary>
    /// Both values are null until they are set.
    /// </summary>
    private string _first;
    private string _second;

    public string GetFirst()
    {
        return _first;
    }

    public void SetFirst(string value)
    {
        _first = value;
    }

    public string GetSecond()
    {
        return _second;
    }

    public void SetSecond(string value)
    {
        _second = value;
    }
}
