/*
 * Exception type for fatal errors, built from a message and optionally an inner exception.
 */
using System;

namespace Torletra.MailMigration.Exceptions
{
	public class TorletraFatalException : Exception
	{
		public TorletraFatalException(string message) : base(message)
		{
		}

		public TorletraFatalException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
