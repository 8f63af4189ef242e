/*
 * String extension methods that strip or replace unwanted characters, build safe file names,
 * replace text with a chosen comparison, split on a string, and test the first or last character.
 * Each method works on its input alone and returns a new string or a flag.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Pri.LongPath;

namespace mireza.Common
{
	public static class StringExtensions
	{
		public static string GetFileNameWithoutExtensionSafe(this string fileName)
		{
			// Path here comes from Pri.LongPath, not System.IO.
			return Path.GetFileNameWithoutExtension(StringUtil.CleanFileName(fileName));
		}

		public static string RemoveCharacterLiterals(this string item)
		{
			// Removes actual tab, line-feed, carriage-return, null, vertical-tab, form-feed, bell
			// and backslash characters, not their escape spellings.
			return Regex.Replace(item, "\\t|\\n|\\r|\\0|\\v|\\f|\\b|\\a|\\\\|", string.Empty);
		}

		public static string RemoveInvalidFileFolderNameChars(this string item)
		{
			if (item != null)
			{
				// A character is kept only if it is in neither GetInvalidFileNameChars nor
				// GetInvalidPathChars; a null input is returned as is.
				item = new string((from s in item where (from c in Path.GetInvalidFileNameChars() where c == s select c).ToList<char>().Count == 0 select s).Where<char>((char s) => !Path.GetInvalidPathChars().Contains<char>(s)).ToArray<char>());
			}
			return item;
		}

		public static string ReplaceAll(this string str, char[] toReplace, string replacement = "")
		{
			// RemoveEmptyEntries drops empty pieces, so repeated, leading and trailing separators
			// vanish: "a,,b," with ',' and "-" gives "a-b".
			string[] pieces = str.Split(toReplace, StringSplitOptions.RemoveEmptyEntries);
			return string.Join(replacement, pieces);
		}

		public static string ReplaceNonPrintableCharacters(this string item, char replaceWith)
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < item.Length; i++)
			{
				char chr = item[i];
				// char.IsControl matches both C0 and C1 control characters, such as tab and
				// newline; the string's length does not change.
				stringBuilder.Append((char.IsControl(chr) ? replaceWith : chr));
			}
			return stringBuilder.ToString();
		}

		[DebuggerStepThrough]
		public static string Replace(this string input, string oldValue, string newValue, StringComparison comparisonType)
		{
			// An empty oldValue would match at every index without advancing, so it returns the
			// input unchanged.
			if (input == null || string.IsNullOrEmpty(oldValue))
			{
				return input;
			}
			StringBuilder stringBuilder = new StringBuilder(input.Length);
			int startIndex = 0;
			while (true)
			{
				int matchIndex = input.IndexOf(oldValue, startIndex, comparisonType);
				if (matchIndex < 0)
				{
					break;
				}
				stringBuilder.Append(input, startIndex, matchIndex - startIndex);
				stringBuilder.Append(newValue);
				// The search resumes after each match, so replaced text is never scanned again:
				// "aa" in "aaa" matches once, at 0.
				startIndex = matchIndex + oldValue.Length;
			}
			stringBuilder.Append(input, startIndex, input.Length - startIndex);
			return stringBuilder.ToString();
		}

		/// <summary>
		/// The string split at every occurrence of the separator text.
		/// </summary>
		public static string[] Split(this string value, string separator, StringSplitOptions options = StringSplitOptions.None)
		{
			return value.Split(new[] { separator }, options);
		}

		/// <summary>
		/// The string begins with the character.
		/// </summary>
		public static bool StartsWith(this string value, char character)
		{
			return !string.IsNullOrEmpty(value) && value[0] == character;
		}

		/// <summary>
		/// The string ends with the character.
		/// </summary>
		public static bool EndsWith(this string value, char character)
		{
			return !string.IsNullOrEmpty(value) && value[value.Length - 1] == character;
		}

		/// <summary>
		/// Trimmed, with every run of white space made one space.
		/// </summary>
		public static string NormalizeSpaces(this string value)
		{
			// A null input gives null; \s+ also matches tabs and line breaks.
			return value == null ? null : System.Text.RegularExpressions.Regex.Replace(value.Trim(), @"\s+", " ");
		}
	}
}
