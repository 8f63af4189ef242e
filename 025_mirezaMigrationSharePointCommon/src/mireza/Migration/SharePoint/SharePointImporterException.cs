/*
 * Exception for import failures. Its message constructors run the text through
 * ExceptionMessageBuilder.BuildImportException. The parameterless and serialization constructors
 * skip that step, so messages restored from serialized data are used as they are.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;
using mireza.Migration.SharePoint.Common;

namespace mireza.Migration.SharePoint
{
    [Serializable]
    public class SharePointImporterException : Exception
    {

		public SharePointImporterException()
		{
		}

		/// <summary>
		/// The built message, not the raw text, becomes Message.
		/// </summary>
		public SharePointImporterException(string message)
            : base(ExceptionMessageBuilder.BuildImportException(message))
		{
		}

		public SharePointImporterException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildImportException(message), innerException)
		{
		}

		protected SharePointImporterException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
		{
			// do nothing;
		}
	}
}
