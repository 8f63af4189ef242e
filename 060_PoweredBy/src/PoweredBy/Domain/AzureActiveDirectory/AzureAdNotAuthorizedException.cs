/*
 * Message-only exception type with no state beyond the base Exception.
 */
namespace PoweredBy.Domain.AzureActiveDirectory
{
    using System;

    public class AzureAdNotAuthorizedException : Exception
    {
        public AzureAdNotAuthorizedException(string message)
            : base(message)
        {
        }
    }
}
