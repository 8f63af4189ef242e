/*
 * Exception for failures while handling an import item. The constructors that take a message pass
 * the text through ExceptionMessageBuilder.BuildImportException before storing it, while the
 * parameterless and serialization constructors do not use that builder.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

/// <summary>
/// A handle item error/exception.
/// </summary>
#pragma warning disable S2376 // Write-only properties should not be used
#pragma warning disable CA1032 // Add standard exception constructors
[Serializable]
internal sealed class ImportException : Exception
{
    public ImportException()
    {
    }

    public ImportException(string message)
        : base(ExceptionMessageBuilder.BuildImportException(message))
    {
    }

    public ImportException(string message, Exception inner)
        : base(ExceptionMessageBuilder.BuildImportException(message), inner)
    {
    }

    protected ImportException(
      SerializationInfo info,
      StreamingContext context)
        : base(info, context)
    {
    }
}
