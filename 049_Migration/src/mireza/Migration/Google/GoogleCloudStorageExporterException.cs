/*
 * Exception for Google Cloud Storage export failures. Messages passed in are rewritten by
 * ExceptionMessageBuilder.BuildExportException; the parameterless constructor keeps the default
 * message, and the protected constructor supports serialization.
 */
using mireza.Common.Exceptions;
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Google
{
	[Serializable]
	public class GoogleCloudStorageExporterException : Exception
	{
		public GoogleCloudStorageExporterException()
		{
		}

		public GoogleCloudStorageExporterException(
			string message) : base(ExceptionMessageBuilder.BuildExportException(message))
		{
		}

		public GoogleCloudStorageExporterException(
			string message,
			Exception innerException)
			: base(ExceptionMessageBuilder.BuildExportException(message),
				innerException)
		{
		}

		protected GoogleCloudStorageExporterException(SerializationInfo info,
			StreamingContext context) : base(info, context)
		{
		}
	}
}
