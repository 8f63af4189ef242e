/*
 * Exception for export failures. Its message constructors run the text through
 * ExceptionMessageBuilder.BuildExportException. The parameterless and serialization constructors
 * skip that step, so messages restored from serialized data are used as they are.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;
using mireza.Migration.SharePoint.Common;

namespace mireza.Migration.SharePoint
{
    [Serializable]
    public class SharePointExporterException : Exception
    {

		public SharePointExporterException()
		{
		}

		/// <summary>
		/// The built message, not the raw text, becomes Message.
		/// </summary>
		public SharePointExporterException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
		{
		}

		public SharePointExporterException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
		{
		}

		protected SharePointExporterException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
		{
			// do nothing;
		}
	}
}
