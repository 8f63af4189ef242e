namespace mireza.Migration.Google
{
    using System;

    /// <summary>
    /// Exception thrown when the exporter encounters exceptions
    /// </summary>
    public class DocumentExporterException : Exception
    {
        /// <summary>
        /// Creates a new instance of a <see cref="DocumentExporterException"/>
        /// </summary>
        public DocumentExporterException()
        {
        }

        /// <summary>
        /// Creates a new instance of a <see cref="DocumentExporterException"/>
        /// </summary>
        /// <param name="message">Exception message</param>
        public DocumentExporterException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of a <see cref="DocumentExporterException"/>
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="innerException">Inner exception</param>
        public DocumentExporterException(string message, Exception innerException)
          : base(message, innerException)
        {
        }
    }
}
