using mireza.Common.Exceptions;
using System;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Google Sites importer exception
    /// </summary>
    [Serializable]
    public class SitesImporterException : Exception
    {
        /// <summary>
        /// Google Sites importer exception
        /// </summary>
        public SitesImporterException()
        {
        }

        /// <summary>
        /// Google Sites importer exception error
        /// </summary>
        /// <param name="message">Error Message</param>
        public SitesImporterException(string message) : base(ExceptionMessageBuilder.BuildImportException(message)) { }

        /// <summary>
        /// Google Sites importer exception error
        /// </summary>
        /// <param name="message">Error Message</param>
        /// <param name="innerException">Inner Exception</param>
        public SitesImporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildImportException(message), innerException) { }
    }
}
