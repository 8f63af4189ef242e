/*
 * Exception type that can be created bare or with a message passed on to the base Exception.
 */
namespace PoweredBy.Domain.Connections.Exceptions;

public class UnsupportedConnectionTypeException : Exception
{
    public UnsupportedConnectionTypeException()
    {
    }

    public UnsupportedConnectionTypeException(string errorMessage)
        : base(errorMessage)
    {
    }
}
