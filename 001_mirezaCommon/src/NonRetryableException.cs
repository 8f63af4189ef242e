using System;

namespace mireza.Common {
	/// <summary>
	/// Exception for not retryable exceptions
	/// </summary>
	public class NonRetryableException : Exception {
		/// <summary>
		/// Initializes a new instance of the <see cref="NonRetryableException"/> class.
		/// </summary>
		public NonRetryableException() : base() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NonRetryableException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public NonRetryableException(string message) : base(message) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NonRetryableException"/> class.
		/// </summary>
		/// <param name="innerException">The inner exception.</param>
		public NonRetryableException(Exception innerException) : this(innerException.Message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NonRetryableException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public NonRetryableException(string message, Exception innerException) : base(message, innerException) {
		}
	}
}
