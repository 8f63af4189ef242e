/*
 * Holds a checkpoint time and count behind plain getters and setters, with no checks; they stay
 * DateTime.MinValue and zero until set.
 */
using System;
namespace mireza.Migration.Notes;

sealed class ResponseInfo
{
    private DateTime _checkpointTime;
    private int _checkpointCount;

    public ResponseInfo() { }

    public DateTime GetCheckpointTime()
    {
        return _checkpointTime;
    }

    public void SetCheckpointTime(DateTime checkpointTime)
    {
        _checkpointTime = checkpointTime;
    }

    public int GetCheckpointCount()
    {
        return _checkpointCount;
    }

    public void SetCheckpointCount(int checkpointCount)
    {
        _checkpointCount = checkpointCount;
    }
}
