/*
 * Exception for Google Cloud Storage import failures. Messages passed in are rewritten by
 * ExceptionMessageBuilder.BuildImportException; the parameterless constructor keeps the default
 * message, and the protected constructor supports serialization.
 */
using mireza.Common.Exceptions;
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Google
{
	[Serializable]
	public class GoogleCloudStorageImporterException : Exception
	{
		public GoogleCloudStorageImporterException()
		{
		}

		public GoogleCloudStorageImporterException(
			string message) : base(ExceptionMessageBuilder.BuildImportException(message))
		{
		}

		public GoogleCloudStorageImporterException(
			string message,
			Exception innerException)
			: base(
				ExceptionMessageBuilder
					.BuildImportException(message),
				innerException)
		{
		}

		protected GoogleCloudStorageImporterException(
			SerializationInfo info,
			StreamingContext context) : base(info,
			context)
		{
		}
	}
}
