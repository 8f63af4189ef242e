using System;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Sets the user on whose behalf a call that came over the gRPC channel runs.
    /// </summary>
    public interface IUserContextSetter
    {
        void SetUserContext(Guid userId, Guid customerId, Guid configurationId, string ipAddress);
    }
}
