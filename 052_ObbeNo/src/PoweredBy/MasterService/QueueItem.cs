/*
 * Holds an import name as key and a migration process id as value, exposed through getter and
 * setter methods on a serializable struct.
 */
using System;

namespace PoweredBy.MasterService;


[Serializable]
internal struct QueueItem
{
    private string _key;
    private string _value;

    public QueueItem(string importName, string migrationProcessId)
    {
        // Assigning default first gives every field a value, which the language requires before
        // the setters can be called on this in a struct constructor.
        this = default;
        SetKey(importName);
        SetValue(migrationProcessId);
    }

    public readonly string GetKey()
    {
        return _key;
    }

    public void SetKey(string key)
    {
        _key = key;
    }

    public readonly string GetValue()
    {
        return _value;
    }

    public void SetValue(string value)
    {
        _value = value;
    }
}
