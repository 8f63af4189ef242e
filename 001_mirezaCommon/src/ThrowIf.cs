/*
 * Guard methods that throw ArgumentNullException, ArgumentOutOfRangeException or
 * ArgumentException. They throw when a value is null, negative, not positive, blank, empty,
 * outside a closed range, on the wrong side of the current time, or fails StringUtil's email or
 * web URL check. Where argumentName carries CallerArgumentExpression and is omitted, the compiler
 * fills in the caller's argument text, so IsNull(user) reports "user".
 */
namespace mireza.Common
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;

	/// <summary>
	/// Utility methods for throwing common exception types.
	/// </summary>
	public static class ThrowIf
	{
		/// <summary>
		/// Utility methods for throwing framework <see cref="ArgumentException"/>
		/// types.
		/// </summary>
		/// <remarks>
		/// Static Methods in this class will throw exceptions when an argument is considered invalid.
		/// </remarks>
		public static class Argument
		{
			/// <summary>
			/// Throws <see cref="ArgumentNullException"/> when <paramref name="argument"/> is <c>null</c>.
			/// </summary>
			/// <param name="argument">The argument to check.</param>
			/// <param name="argumentName">The name of the argument in the code.</param>
			[DebuggerStepThrough]
			public static void IsNull(object argument, [System.Runtime.CompilerServices.CallerArgumentExpression("argument")] String argumentName = null)
			{
				if (argument == null)
					throw new ArgumentNullException(argumentName);
			}

			/// <summary>
			/// IsNull for callers that name the type (IsNull&lt;string&gt;(value, "name")).
			/// </summary>
			[DebuggerStepThrough]
			public static void IsNull<T>(T argument, [System.Runtime.CompilerServices.CallerArgumentExpression("argument")] String argumentName = null) where T : class
			{
				// Casts to object and passes the name on explicitly, so the name captured at this
				// call site is the one reported.
				IsNull((object)argument, argumentName);
			}

			[DebuggerStepThrough]
			public static void IsNegative(long argument, String argumentName)
			{
				// Zero passes here but fails IsNegativeOrZero; the long, int, float and decimal
				// overloads all keep this same pair of rules.
				if (argument < 0)
					throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must not be negative.");
			}

			[DebuggerStepThrough]
			public static void IsNegativeOrZero(long argument, String argumentName)
			{
				// Zero throws here, with the "must be positive" message.
				if (argument <= 0)
					throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must be positive.");
			}

			[DebuggerStepThrough]
			public static void IsNegative(int argument, String argumentName)
			{
				if (argument < 0)
					throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must not be negative.");
			}

			[DebuggerStepThrough]
			public static void IsNegativeOrZero(int argument, String argumentName)
			{
				if (argument <= 0)
					throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must be positive.");
			}

			[DebuggerStepThrough]
			public static void IsNegative(float argument, String argumentName)
			{
				if (argument < 0)
					throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must not be negative.");
			}

			[DebuggerStepThrough]
			public static void IsNegativeOrZero(float argument, String argumentName)
			{
				if (argument <= 0)
					throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must be positive.");
			}

			[DebuggerStepThrough]
			public static void IsNegative(decimal argument, String argumentName)
			{
				if (argument < 0)
					throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must not be negative.");
			}

			[DebuggerStepThrough]
			public static void IsNegativeOrZero(decimal argument, String argumentName)
			{
				if (argument <= 0)
					throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must be positive.");
			}

			[DebuggerStepThrough]
			public static void IsEmpty(Guid argument, [System.Runtime.CompilerServices.CallerArgumentExpression("argument")] String argumentName = null)
			{
				if (argument.Equals(Guid.Empty))
					throw new ArgumentException("\"" + argumentName + "\" cannot be empty guid.", argumentName);
			}

			[DebuggerStepThrough]
			public static void IsEmpty(String argument, [System.Runtime.CompilerServices.CallerArgumentExpression("argument")] String argumentName = null)
			{
				// Null becomes an empty string and the value is trimmed, so null, "" and "   " all
				// throw as blank.
				if (String.IsNullOrEmpty((argument ?? String.Empty).Trim()))
					throw new ArgumentException("\"" + argumentName + "\" cannot be blank.", argumentName);
			}

			[DebuggerStepThrough]
			public static void IsInPast(DateTime argument, String argumentName)
			{
				// Compares against local DateTime.Now at the moment of the call. A value equal to
				// now passes both this check and IsInFuture.
				if (argument < DateTime.Now)
					throw new ArgumentOutOfRangeException(argumentName);
			}

			[DebuggerStepThrough]
			public static void IsInFuture(DateTime argument, String argumentName)
			{
				if (argument > DateTime.Now)
					throw new ArgumentOutOfRangeException(argumentName);
			}

			[DebuggerStepThrough]
			public static void IsEmpty<T>(ICollection<T> argument, String argumentName)
			{
				// Null gives ArgumentNullException before Count is read. A List<T> argument binds
				// to this overload rather than the IEnumerable one.
				IsNull(argument, argumentName);

				if (argument.Count == 0)
					throw new ArgumentException("Collection cannot be empty.", argumentName);
			}

			[DebuggerStepThrough]
			public static void IsEmpty<T>(IEnumerable<T> argument, String argumentName)
			{
				IsNull(argument, argumentName);

				// Any() pulls at most the first element, so a lazy sequence is partly enumerated
				// by this check.
				if (!argument.Any())
					throw new ArgumentException("Collection cannot be empty.", argumentName);
			}

			[DebuggerStepThrough]
			public static void IsOutOfRange(int argument, int min, int max, String argumentName)
			{
				// Both bounds are inclusive: with min 1 and max 10, the values 1 and 10 pass while
				// 0 and 11 throw.
				if (argument < min || argument > max)
					throw new ArgumentOutOfRangeException(argumentName, string.Format("{0} must be between \"{1}\"-\"{2}\".", argumentName, min, max));
			}

			[DebuggerStepThrough]
			public static void IsInvalidEmail(String argument, String argumentName)
			{
				// Blank input throws the blank message first, so StringUtil.IsValidEmail only sees
				// text that is not blank.
				IsEmpty(argument, argumentName);
				if (!StringUtil.IsValidEmail(argument))
					throw new ArgumentException("\"" + argumentName + "\" is not a valid email address.", argumentName);
			}

			[DebuggerStepThrough]
			public static void IsInvalidWebUrl(String argument, String argumentName)
			{
				// Same order as the email check: blank input is rejected before the URL test runs.
				IsEmpty(argument, argumentName);
				if (!StringUtil.IsValidWebUrl(argument))
					throw new ArgumentException("\"" + argumentName + "\" is not a valid web url.", argumentName);
			}
		}
	}
}
