using mireza.Common.Exceptions;
using System;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Google Sites exporter exception
    /// </summary>
    [Serializable]
    public class SitesExporterException : Exception
    {
        /// <summary>
        /// Google Sites exporter exception
        /// </summary>
        public SitesExporterException()
        {
        }

        /// <summary>
        /// Google Sites exporter exception error
        /// </summary>
        /// <param name="message">Error Message</param>
        public SitesExporterException(string message) : base(ExceptionMessageBuilder.BuildExportException(message)) { }

        /// <summary>
        /// Google Sites exporter exception error
        /// </summary>
        /// <param name="message">Error Message</param>
        /// <param name="innerException">Inner Exception</param>
        public SitesExporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException) { }
    }
}
