/*
 * Adds user, customer and session ids to the request's client details.
 */
using System;

namespace MelveVia.Grpc.Common.Interfaces
{
    public interface IUserContext : IAuditRequestContext
    {
        Guid UserId { get; }
        Guid CustomerId { get; }
        Guid SessionId { get; }
    }
}
