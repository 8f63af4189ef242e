namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// AppMetadataType as the callers of the gRPC channel use it.
    /// </summary>
    public enum AppMetadataType
    {
        Jwt,
        WebJwt
    }
}
