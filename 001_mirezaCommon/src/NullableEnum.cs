/*
 * Parses text to an enum; any failure, null included, yields the member numbered 0, never null.
 */
using System;

namespace mireza.Common
{
	public class NullableEnum
	{
		public static T? Parse<T>(string value) where T:struct {
			try {
				return (T)Enum.Parse(typeof(T), value);
			} catch {
				return (T)Enum.ToObject(typeof(T), 0);
			}
		}
	}
}
