/*
 * Exception type for import failures; all three constructors forward to Exception unchanged.
 */
using System;

internal sealed class ImportException : Exception
{
  public ImportException()
    : base()
  {
  }

  public ImportException(string message)
    : base(message)
  {
  }

  public ImportException(string message, Exception innerException)
    : base(message, innerException)
  {
  }
}
