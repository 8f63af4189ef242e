/*
 * Thrown by GetSafeFullPath when a relative path is rooted, has an invalid segment or escapes the
 * base.
 */
using System;

namespace PoweredBy.Domain.Utils;

public class InvalidFilePathException : Exception
{
    public InvalidFilePathException( string message ) : base( message )
    {
    }

    public InvalidFilePathException( string message, Exception innerException ) : base( message, innerException )
    {
    }
}
