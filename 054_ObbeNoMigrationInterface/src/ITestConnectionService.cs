/*
 * Runs a connection test in steps: StartTest begins it and returns a start model, then GetProgress
 * polls it and Stop ends it, both taking a progress request.
 */
using MelveVia.Grpc.Common.Models.TestConnection;
using System.ServiceModel;
using System.Threading.Tasks;
using PoweredBy.Common.Requests;
using PoweredBy.MigrationInterface.Models;

namespace PoweredBy.MigrationInterface
{
    public interface ITestConnectionService
    {
        Task<TestStartModel> StartTest(TestConnectionRequest request);

        Task<ConnectionTestResultModel> GetProgress(TestConnectionProgressRequest request);

        void Stop(TestConnectionProgressRequest request);
    }
}
