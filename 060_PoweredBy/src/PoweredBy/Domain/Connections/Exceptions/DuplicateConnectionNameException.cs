/*
 * Parameterless exception type that carries no message or extra data.
 */
namespace PoweredBy.Domain.Connections.Exceptions;

public class DuplicateConnectionNameException : Exception
{
    public DuplicateConnectionNameException()
    {
    }
}
