/*
 * Defines six serializable exception types for export and import failures on Office 365, OneDrive
 * and on-premise SharePoint. Each type derives directly from Exception, not from a shared base, so
 * a catch block has to name each type it wants to handle. The exporter types pass any given
 * message through ExceptionMessageBuilder.BuildExportException, and the importer types pass it
 * through BuildImportException. The parameterless constructors skip the builder and keep the
 * default Exception message. The protected constructors restore state from serialization data and
 * pass it straight to the base, so the message is not built a second time.
 */
using mireza.Common.Exceptions;
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.SharePoint.Exceptions
{
    /// <summary>
    /// The message goes through the export builder, so Message holds the built text rather than the
    /// raw argument.
    /// </summary>
    [Serializable]
    public class O365ExporterException : Exception
    {
        public O365ExporterException()
        {
        }

        public O365ExporterException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        /// <summary>
        /// The inner exception is passed on unchanged; only the message is rewritten.
        /// </summary>
        public O365ExporterException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }

        /// <summary>
        /// On deserialization the stored message is restored as it is; running the builder again
        /// would wrap the message twice.
        /// </summary>
        protected O365ExporterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// This is the import counterpart, and its messages go through the import builder.
    /// </summary>
    [Serializable]
    public class O365ImporterException : Exception
    {
        public O365ImporterException()
        {
        }

        public O365ImporterException(string message)
            : base(ExceptionMessageBuilder.BuildImportException(message))
        {
        }

        public O365ImporterException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildImportException(message), innerException)
        {
        }

        protected O365ImporterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// This type has the same shape as the Office 365 exporter type but is a separate type, so it
    /// is caught separately.
    /// </summary>
    [Serializable]
    public class OneDriveExporterException : Exception
    {
        public OneDriveExporterException()
        {
        }

        public OneDriveExporterException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public OneDriveExporterException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }

        protected OneDriveExporterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// OneDrive import failures use the import builder.
    /// </summary>
    [Serializable]
    public class OneDriveImporterException : Exception
    {
        public OneDriveImporterException()
        {
        }

        public OneDriveImporterException(string message)
            : base(ExceptionMessageBuilder.BuildImportException(message))
        {
        }

        public OneDriveImporterException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildImportException(message), innerException)
        {
        }

        protected OneDriveImporterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// On-premise export failures use the export builder, like the other exporter types.
    /// </summary>
    [Serializable]
    public class SharePointOnPremiseExporterException : Exception
    {
        public SharePointOnPremiseExporterException()
        {
        }

        public SharePointOnPremiseExporterException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public SharePointOnPremiseExporterException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }

        protected SharePointOnPremiseExporterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// On-premise import failures use the import builder.
    /// </summary>
    [Serializable]
    public class SharePointOnPremiseImporterException : Exception
    {
        public SharePointOnPremiseImporterException()
        {
        }

        public SharePointOnPremiseImporterException(string message)
            : base(ExceptionMessageBuilder.BuildImportException(message))
        {
        }

        public SharePointOnPremiseImporterException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildImportException(message), innerException)
        {
        }

        protected SharePointOnPremiseImporterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
