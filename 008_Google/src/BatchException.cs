using System;

/// <summary>
/// A failed step of an older Google batch operation (Drive locks, GData contact/group/settings
/// imports): the message says what failed; an inner exception may carry the cause.
/// </summary>
public class BatchException : Exception
{
    public BatchException(string message) : base(message)
    {
    }

    public BatchException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
