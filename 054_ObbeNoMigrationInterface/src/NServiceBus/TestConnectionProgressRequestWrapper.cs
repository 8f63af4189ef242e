using NServiceBus;
using ObbeNo.Common.Requests;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Wraps the shared request type so it can be sent as a bus message.
    /// </summary>
    public class TestConnectionProgressRequestWrapper : IMessage
    {
        public TestConnectionProgressRequest Request { get; set; }
    }
}
