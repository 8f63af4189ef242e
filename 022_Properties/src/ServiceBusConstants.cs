/// <summary>
/// Values the workers report through the service bus that the console reads.
/// </summary>
internal static class ServiceBusConstants
{
    /// <summary>
    /// Version a worker reports when it does not know its own; it parses as a Version (0.0.0.0),
    /// so such a worker always counts as outdated.
    /// </summary>
    internal const string UnknownVersion = "0.0.0.0";
}
