/*
 * Exception type for the Microsoft device flow, with the standard constructors and no state beyond
 * what Exception holds. The protected constructor lets it be deserialized.
 */
using System;
using System.Runtime.Serialization;
using PoweredBy.Domain.Common;

namespace PoweredBy.Web.Common
{
	[Serializable]
	public class MicrosoftDeviceFlowException : Exception
	{

		public MicrosoftDeviceFlowException(string message) : base(message)
		{
		}

		public MicrosoftDeviceFlowException() : base()
		{
		}

		public MicrosoftDeviceFlowException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected MicrosoftDeviceFlowException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
