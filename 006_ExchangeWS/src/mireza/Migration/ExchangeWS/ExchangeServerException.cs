/*
 * Exception raised when loading Exchange users fails or the management service session is not
 * initialised.
 */
using System;
namespace mireza.Migration.ExchangeWS
{
	public class ExchangeServerException : Exception
	{
		public ExchangeServerException()
		{
		}
		public ExchangeServerException(string message) : base(message)
		{
		}
		public ExchangeServerException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
