using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models.TestConnection;
using PoweredBy.Common.Requests;
using MelveVia.Grpc.Common.Models.TestConnection;
using PoweredBy.Common.Requests;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Connection tests run by the migration service for the web portal.
    /// </summary>
    public interface ITestConnectionService
    {
        Task<TestStartModel> StartTest(TestConnectionRequest request);
        Task<ConnectionTestResultModel> GetProgress(TestConnectionProgressRequest request);
        Task Stop(TestConnectionStopRequest request);
    }
}
