namespace MelveVia.Grpc.Services.Interfaces
{
    /// <summary>
    /// Builds the gRPC server of the web portal, which receives the services' events.
    /// </summary>
    public interface IGrpcWebServiceFactory
    {
        IGrpcWebService BuildGrpcWebService();
    }
}
