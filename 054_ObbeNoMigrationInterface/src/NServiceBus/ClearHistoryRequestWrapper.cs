using NServiceBus;
using ObbeNo.Common.Requests;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Request to delete migration history as described by Request.
    /// </summary>
    public class ClearHistoryRequestWrapper : IMessage
    {
        public ClearHistoryRequest Request { get; set; }
    }
}
