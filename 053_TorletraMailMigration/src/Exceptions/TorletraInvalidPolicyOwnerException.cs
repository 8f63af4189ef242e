/*
 * Exception type that carries only a message, passed to Exception.
 */
using System;

namespace Torletra.MailMigration.Exceptions
{
	public class TorletraInvalidPolicyOwnerException : Exception
	{
		public TorletraInvalidPolicyOwnerException(string message) : base(message)
		{
		}
	}
}
