namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// The service-process commands a secondary serves (see IServiceControllerClient).
    /// </summary>
    public interface IServiceController
    {
        void Upgrade(string installerUrl, string version);
    }
}
