namespace mireza.Migration.Core
{
    /// <summary>
    /// What the API throughput statistics say about one direction (import or export) of a user's
    /// migration: no indication yet, or no API calls seen in the window (inactive).
    /// </summary>
    public enum APIThroughputState
    {
        NoIndication = 0,
        Inactive = 1
    }
}
