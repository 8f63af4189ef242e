using System.Threading.Tasks;

namespace MelveVia.Grpc.Clients.Interfaces
{
    /// <summary>
    /// Commands the primary sends to the service process of a secondary.
    /// </summary>
    public interface IServiceControllerClient
    {
        Task Upgrade(string installerUrl, string version);
    }
}
