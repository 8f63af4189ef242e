/// <summary>
/// Holds a single mutable retry count, read and written through plain accessors.
/// </summary>
internal sealed class RetryState
{
    private int _retryCount;
    public RetryState()
    {
    }
    public int GetRetryCount()
    {
        return _retryCount;
    }
    public void SetRetryCount(int retryCount)
    {
        _retryCount = retryCount;
    }
}
