using NServiceBus;
using ObbeNo.Common.Requests;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Wraps the shared request type so it can be sent as a bus message.
    /// </summary>
    public class TestConnectionRequestWrapper : IMessage
    {
        public TestConnectionRequest Request { get; set; }
    }
}
