

namespace MelveVia.Grpc.Common.Models.TestConnection
{
    /// <summary>
    /// Asks the service to stop the connection test with the given task id.
    /// </summary>
    public class TestConnectionStopRequest
    {
        public string TaskId { get; set; }

        /// <summary>
        /// The portal stops a test with the same request it polls the progress with.
        /// </summary>
        public static implicit operator TestConnectionStopRequest(TestConnectionProgressRequest request)
        {
            return request == null ? null : new TestConnectionStopRequest { TaskId = request.TaskId };
        }
    }
}
