/*
 * Defines the exception raised for export failures. The constructors that take a message run it
 * through ExceptionMessageBuilder.BuildExportException before passing it to the base. The
 * serialization constructor restores state unchanged.
 */
using System;
using mireza.Common.Exceptions;

[Serializable]
internal sealed class ExportException : System.Exception
{
  public ExportException()
  {
  }

  public ExportException( string message )
    : base( ExceptionMessageBuilder.BuildExportException( message ) )
  {
  }

  public ExportException( string message, System.Exception inner )
    : base( ExceptionMessageBuilder.BuildExportException( message ), inner )
  {
  }

  protected ExportException(
    System.Runtime.Serialization.SerializationInfo info,
    System.Runtime.Serialization.StreamingContext context )
    : base( info, context )
  {
  }
}
