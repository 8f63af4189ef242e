/*
 * Exception type for import failures. Its message constructors pass the text through
 * ExceptionMessageBuilder.BuildImportException, and it keeps the serialization constructor that
 * [Serializable] types need.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Migration.Google
{
  [Serializable]
  public class GoogleImporterException : Exception
  {
    public GoogleImporterException()
    {
    }

    public GoogleImporterException(string message) : base(ExceptionMessageBuilder.BuildImportException(message))
    {
    }

    public GoogleImporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildImportException(message), innerException)
    {
    }

    protected GoogleImporterException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
