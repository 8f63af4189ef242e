using System.ServiceModel;
using System.Threading.Tasks;
using ObbeNo.Common.Requests;
using ObbeNo.MigrationInterface.Models;

namespace ObbeNo.MigrationInterface
{
    public interface ITestConnectionService
    {
        Task<TestStartModel> StartTest(TestConnectionRequest request);

        Task<ConnectionTestResultModel> GetProgress(TestConnectionProgressRequest request);

        void Stop(TestConnectionProgressRequest request);
    }
}
