/*
 * Converts one test step from the service model into the API result, copying name and message and
 * mapping the status.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.TestConnection;

namespace PoweredBy.Web.Models.ZenroVoApi.TestConnection
{
    public class TestResult
    {
        /// <summary>
        /// Success, Failed and Warning map one to one, and any other status becomes Testing. A null
        /// model throws NullReferenceException on the first read of Name.
        /// </summary>
        public TestResult(TestResultModel model)
        {
            this.Name = model.Name;
            // The service reports a step still running as InProgress; the API calls it Testing.
            this.Status = model.Status switch
            {
                PoweredBy.MigrationInterface.Models.TestStatus.Success => TestConnectionStatus.Success,
                PoweredBy.MigrationInterface.Models.TestStatus.Failed => TestConnectionStatus.Failed,
                PoweredBy.MigrationInterface.Models.TestStatus.Warning => TestConnectionStatus.Warning,
                _ => TestConnectionStatus.Testing
            };
            this.Message = model.Message;
        }

        public string Name { get; set; }

        public TestConnectionStatus Status { get; set; }

        public string Message { get; set; }
    }
}
