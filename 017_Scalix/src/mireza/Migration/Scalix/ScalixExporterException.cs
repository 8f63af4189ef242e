/*
 * Exception type that the exporter code throws for server SOAP faults and for empty responses or
 * names, with the three usual constructor forms.
 */
using System;
using mireza.Migration.Core;

namespace mireza.Migration.Scalix
{
    public class ScalixExporterException : Exception
    {
        public ScalixExporterException()
        {
        }

        public ScalixExporterException(String message)
            : base(message)
        {
        }

        public ScalixExporterException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
