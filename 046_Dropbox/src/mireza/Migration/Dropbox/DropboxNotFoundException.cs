/*
 * An exception whose message constructors pass the message through
 * ExceptionMessageBuilder.BuildExportException before Exception stores it, with a protected
 * constructor for serialization.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Migration.Dropbox
{
  [Serializable]
  public class DropboxNotFoundException : Exception
  {
    public DropboxNotFoundException()
    {
    }
    public DropboxNotFoundException(string message) : base(ExceptionMessageBuilder.BuildExportException(message)) { }
    public DropboxNotFoundException(string message, Exception inner) : base(ExceptionMessageBuilder.BuildExportException(message) , inner)
    {
    }

    protected DropboxNotFoundException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
