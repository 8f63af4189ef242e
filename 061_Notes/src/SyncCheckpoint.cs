/*
 * Holds a timestamp and a count through plain getters and setters with no checks; a new instance
 * starts at DateTime.MinValue and zero.
 */
namespace mireza.Migration.Notes;

using System;

internal sealed class SyncCheckpoint
{
    #region Private Fields
    private DateTime _timestamp;
    private int _count;
    #endregion

    #region Public Methods

    public DateTime GetTimestamp()
    {
        return _timestamp;
    }

    public void SetTimestamp(DateTime value)
    {
        _timestamp = value;
    }

    public int GetCount()
    {
        return _count;
    }

    public void SetCount(int value)
    {
        _count = value;
    }

    #endregion
}
