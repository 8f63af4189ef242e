using System;

namespace mireza.Migration.Notes
{
    /// <summary>
    /// Raised when a Notes database, view, document or the Notes session cannot be used for the
    /// export.
    /// </summary>
    public class NotesExporterException : Exception
    {
        public NotesExporterException(string message) : base(message)
        {
        }

        public NotesExporterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
