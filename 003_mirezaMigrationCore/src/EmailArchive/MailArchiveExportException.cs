/*
 * Adds no behaviour beyond Exception: each constructor passes its arguments straight to the base,
 * so callers can catch this type apart from other exceptions.
 */
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Core.EmailArchive {
  /// <summary>
  /// Exceptions for MailArchive exports.
  /// </summary>
  public class MailArchiveExportException: Exception {
    public MailArchiveExportException() {
    }

    public MailArchiveExportException(string message) : base(message) {
    }

    /// <summary>
    /// Keeps the causing exception as InnerException so its stack trace is not lost.
    /// </summary>
    public MailArchiveExportException(string message, Exception innerException) : base(message, innerException) {
    }

    /// <summary>
    /// Rebuilds the exception from serialized data.
    /// </summary>
    protected MailArchiveExportException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
  }
}
