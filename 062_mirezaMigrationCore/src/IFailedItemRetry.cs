namespace mireza.Migration.Core
{
    /// <summary>
    /// An item that carries the failed-item record it was retried from, if any.
    /// </summary>
    public interface IFailedItemRetry
    {
        FailedItemRetry FailedItemRetry { get; set; }
    }
}
