/*
 * Holds a sync token and sync time through plain get and set methods, with no checks.
 */
using System;

internal sealed class SyncCheckpoint
{

    private string _syncToken;
    /// <summary>
    /// Holds DateTime.MinValue until SetSyncTime runs.
    /// </summary>
    private DateTime _syncTime;

    public SyncCheckpoint()
    {
    }

    public string GetSyncToken()
    {
        return _syncToken;
    }

    public void SetSyncToken(string value)
    {
        _syncToken = value;
    }
    

    public DateTime GetSyncTime()
    {
        return _syncTime;
    }

    public void SetSyncTime(DateTime value)
    {
        _syncTime = value;
    }

}
