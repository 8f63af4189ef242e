using NServiceBus;
using ObbeNo.Common.Requests;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Reuses the progress request type so a stop names the same test that GetProgress queries.
    /// </summary>
    public class StopTestConnectionRequestWrapper : IMessage
    {
        public TestConnectionProgressRequest Request { get; set; }
    }
}
