using System;
using System.Runtime.Serialization;

using mireza.Common.Exceptions;

namespace mireza.Migration.Core.EmailArchive;

/// <summary>
/// Exception class for email archive export errors.
/// </summary>
/// <seealso cref="System.Exception" />
[Serializable]
public class MailArchiveExportException : Exception
{
    /// <summary>Initializes a new instance of the <see cref="MailArchiveExportException"/> class.</summary>
    public MailArchiveExportException()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="MailArchiveExportException"/> class.</summary>
    /// <param name="message">The message that describes the error.</param>
    public MailArchiveExportException(string message)
        : base(ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    /// <summary>Initializes a new instance of the <see cref="MailArchiveExportException"/> class.</summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public MailArchiveExportException(string message, Exception innerException)
        : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="MailArchiveExportException"/> class.</summary>
    /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
    /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
    /// <exception cref="ArgumentNullException"><paramref name="info" /> parameter is <see langword="null" />.</exception>
    /// <exception cref="SerializationException">The class name is <see langword="null" /> or <see cref="P:System.Exception.HResult" /> is zero (0).</exception>
    protected MailArchiveExportException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
