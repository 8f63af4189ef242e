namespace PoweredBy.Common.SignalR;

/// <summary>
/// The rest of MainHub: its connection log lines.
/// </summary>
public partial class MainHub
{
    /// <summary>
    /// Logs the event with the connection id and the signed-in user's name.
    /// </summary>
    private void LogClientEvent(string message)
    {
        _logger.Debug("{0}. ConnectionId: {1}, User: {2}", message, Context?.ConnectionId, Context?.User?.Identity?.Name);
    }
}
