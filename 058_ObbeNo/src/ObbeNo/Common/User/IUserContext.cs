using System;

namespace PoweredBy.Common.User
{
    /// <summary>
    /// Getters only, so consumers can read the context through it but not change it.
    /// </summary>
    public interface IUserContext : IAuditRequestContext
    {
        Guid UserId { get; }
        Guid CustomerId { get; }
        Guid SessionId { get; }
    }
}
