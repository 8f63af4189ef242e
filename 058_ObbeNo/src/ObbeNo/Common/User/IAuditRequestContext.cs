/*
 * Exposes the client IP address and user agent of a request.
 */
using MelveVia.Grpc.Common.Interfaces;
namespace MelveVia.Grpc.Common.Interfaces
{
    public interface IAuditRequestContext
    {
        string IpAddress { get; }
        string UserAgent { get; }
    }
}
