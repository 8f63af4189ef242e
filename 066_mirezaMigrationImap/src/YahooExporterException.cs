/*
 * Exception raised for Yahoo export failures. Both message constructors first pass the text
 * through ExceptionMessageBuilder.BuildExportException. The protected constructor restores the
 * exception from serialized data.
 */
namespace mireza.Migration.Imap {
  using mireza.Common.Exceptions;
  using System;
  using System.Runtime.Serialization;

  [Serializable]
  public class YahooExporterException : Exception {
    public YahooExporterException() {
    }

    public YahooExporterException(string message)
      : base(ExceptionMessageBuilder.BuildExportException(message)) {
    }

    public YahooExporterException(string message, Exception innerException)
      : base(ExceptionMessageBuilder.BuildExportException(message), innerException) {
    }

    protected YahooExporterException(SerializationInfo info, StreamingContext context)
      : base(info, context) {
    }
  }
}
