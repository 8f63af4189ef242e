/*
 * Exception raised for Outlook export failures. Both message constructors first pass the text
 * through ExceptionMessageBuilder.BuildExportException. The protected constructor restores the
 * exception from serialized data.
 */
namespace mireza.Migration.Imap {
  using mireza.Common.Exceptions;
  using System;
  using System.Runtime.Serialization;

  [Serializable]
  public class OutlookExporterException : Exception {
    public OutlookExporterException() {
    }

    public OutlookExporterException(string message)
      : base(ExceptionMessageBuilder.BuildExportException(message)) {
    }

    public OutlookExporterException(string message, Exception innerException)
      : base(ExceptionMessageBuilder.BuildExportException(message), innerException) {
    }

    protected OutlookExporterException(SerializationInfo info, StreamingContext context)
      : base(info, context) {
    }
  }
}
