/*
 * Asks for a connection test's progress, carrying the caller's user context plus a task id.
 */
using MelveVia.Grpc.Common.Models;
using PoweredBy.Common.User;

namespace MelveVia.Grpc.Common.Models.TestConnection
{
    public class TestConnectionProgressRequest : UserContext
    {
        private string taskId;

        public TestConnectionProgressRequest() { }

        public string TaskId
        {
            get => taskId;
            set => taskId = value;
        }
    }
}
