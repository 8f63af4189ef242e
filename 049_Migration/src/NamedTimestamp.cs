/*
 * Immutable pair of a name and a DateTime, set once by the constructor and read back through two
 * getters.
 */
using System;

internal sealed class NamedTimestamp
{
    private readonly DateTime timestamp;
    private readonly string name;

    public NamedTimestamp(string name, DateTime timestamp)
    {
        this.name = name;
        this.timestamp = timestamp;
    }

    public DateTime GetTimestamp()
    {
        return timestamp;
    }
    public string GetName()
    {
        return name;
    }
}
