namespace MelveVia.Grpc.Services.Interfaces
{
    /// <summary>
    /// A gRPC server of this process; Start opens its port on 127.0.0.1, Stop closes it.
    /// </summary>
    public interface IGrpcSecondaryMigrationService
    {
        void Start();
        void Stop();
    }
}
