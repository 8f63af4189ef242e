using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace mireza.Common
{
    public static partial class StringUtil
    {
        private static readonly Regex DurationRegex = new Regex(
            @"^(?<sign>[+-])?P(?:(?<w>\d+)W)?(?:(?<d>\d+)D)?(?:T(?:(?<h>\d+)H)?(?:(?<m>\d+)M)?(?:(?<s>\d+)S)?)?$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// The items joined with ", "; a null list gives an empty string.
        /// </summary>
        public static string GetListString<T>(this IEnumerable<T> list)
        {
            return list == null ? string.Empty : string.Join(", ", list.Select(i => i?.ToString()));
        }

        /// <summary>
        /// The pairs as "name=value", joined with ", ".
        /// </summary>
        public static string GetListString(this IEnumerable<NameValueStringPair> list)
        {
            return list == null ? string.Empty : string.Join(", ", list.Select(p => p == null ? string.Empty : $"{p.Name}={p.Value}"));
        }

        /// <summary>
        /// The non-empty lines joined with line breaks (an address from street, city and so on).
        /// </summary>
        public static string ConcatLines(params string[] lines)
        {
            return lines == null ? string.Empty : string.Join(Environment.NewLine, lines.Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => l.Trim()));
        }

        /// <summary>
        /// A byte count with its unit (bytes, KB, MB, GB, TB, PB, 1024 each) and the given number of
        /// decimals: 1536 with 2 gives "1.50 KB".
        /// </summary>
        public static string StrFormatByteSizeCustom(double bytes, int decimals = 2)
        {
            string[] units = { "bytes", "KB", "MB", "GB", "TB", "PB" };
            var value = Math.Abs(bytes);
            var unit = 0;
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }

            if (bytes < 0)
            {
                value = -value;
            }

            return unit == 0
                ? string.Format(CultureInfo.InvariantCulture, "{0:0} {1}", value, units[unit])
                : string.Format(CultureInfo.InvariantCulture, "{0} {1}", value.ToString("F" + Math.Max(0, decimals), CultureInfo.InvariantCulture), units[unit]);
        }

        /// <summary>
        /// As StrFormatByteSizeCustom(double, int); no value counts as 0.
        /// </summary>
        public static string StrFormatByteSizeCustom(double? bytes, int decimals = 2)
        {
            return StrFormatByteSizeCustom(bytes ?? 0, decimals);
        }

        /// <summary>
        /// A byte count with its unit and one decimal: "1.5 GB".
        /// </summary>
        public static string GetFormattedBytes(this double bytes)
        {
            return StrFormatByteSizeCustom(bytes, 1);
        }

        public static string GetFormattedBytes(this long bytes)
        {
            return StrFormatByteSizeCustom(bytes, 1);
        }

        public static string GetFormattedBytes(this long? bytes)
        {
            return StrFormatByteSizeCustom(bytes ?? 0, 1);
        }

        /// <summary>
        /// At most maxLength characters.
        /// </summary>
        public static string Truncate(this string text, int maxLength)
        {
            if (string.IsNullOrEmpty(text) || maxLength < 0 || text.Length <= maxLength)
            {
                return text;
            }

            return text.Substring(0, maxLength);
        }

        /// <summary>
        /// Removes the suffix once when the text ends with it (ordinal comparison).
        /// </summary>
        public static string TrimFromEnd(this string text, string suffix)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(suffix) || !text.EndsWith(suffix, StringComparison.Ordinal))
            {
                return text;
            }

            return text.Substring(0, text.Length - suffix.Length);
        }

        /// <summary>
        /// Replaces the ending when the text ends with it; false when it does not.
        /// </summary>
        public static bool TryReplaceEndString(ref string text, string ending, string replacement, bool caseSensitive)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(ending)
                || !text.EndsWith(ending, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            text = text.Substring(0, text.Length - ending.Length) + replacement;
            return true;
        }

        /// <summary>
        /// The first entry whose name ends the text (not case sensitive) replaces that ending with
        /// its value; false when none matches.
        /// </summary>
        public static bool ReplaceEndStrings(IEnumerable<NameValueStringPair> replacements, ref string text)
        {
            if (replacements == null)
            {
                return false;
            }

            foreach (var pair in replacements)
            {
                if (pair != null && TryReplaceEndString(ref text, pair.Name, pair.Value ?? string.Empty, false))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool ReplaceEndStrings(IDictionary<string, string> replacements, ref string text)
        {
            return ReplaceEndStrings(replacements?.Select(p => new NameValueStringPair { Name = p.Key, Value = p.Value }), ref text);
        }

        /// <summary>
        /// The whole text equals an entry's name (not case sensitive) and becomes its value.
        /// </summary>
        public static bool ReplaceExactMatch(IDictionary<string, string> replacements, ref string text)
        {
            if (replacements == null || string.IsNullOrEmpty(text))
            {
                return false;
            }

            var key = text;
            var match = replacements.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
            if (match.Key == null)
            {
                return false;
            }

            text = match.Value;
            return true;
        }

        public static bool ReplaceExactMatch(IEnumerable<NameValueStringPair> replacements, ref string text)
        {
            return ReplaceExactMatch(replacements?.Where(p => p?.Name != null).GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().Value, StringComparer.OrdinalIgnoreCase), ref text);
        }

        /// <summary>
        /// Every occurrence of every entry's name (not case sensitive) becomes its value; true when
        /// the text changed.
        /// </summary>
        public static bool ReplaceStrings(IDictionary<string, string> replacements, ref string text)
        {
            if (replacements == null || string.IsNullOrEmpty(text))
            {
                return false;
            }

            var original = text;
            foreach (var pair in replacements.Where(p => !string.IsNullOrEmpty(p.Key)))
            {
                text = Regex.Replace(text, Regex.Escape(pair.Key), (pair.Value ?? string.Empty).Replace("$", "$$"), RegexOptions.IgnoreCase);
            }

            return !string.Equals(original, text, StringComparison.Ordinal);
        }

        /// <summary>
        /// Replaces a user: an entry matching the whole address wins; else one matching the name
        /// part before '@' replaces that part and keeps the domain.
        /// </summary>
        public static bool ReplaceUserStrings(IDictionary<string, string> replacements, ref string address)
        {
            if (ReplaceExactMatch(replacements, ref address))
            {
                return true;
            }

            if (replacements == null || string.IsNullOrEmpty(address))
            {
                return false;
            }

            var name = GetEmailNamePart(address);
            var domain = address.Length > name.Length ? address.Substring(name.Length) : string.Empty;
            if (!ReplaceExactMatch(replacements, ref name))
            {
                return false;
            }

            address = name.Contains('@') ? name : name + domain;
            return true;
        }

        /// <summary>
        /// Lower-cases the text, then applies each [from, to] row of the table in turn.
        /// </summary>
        public static string ApplyCustomConversions(string text, string[,] conversions)
        {
            if (string.IsNullOrEmpty(text) || conversions == null)
            {
                return text;
            }

            var result = text.ToLowerInvariant();
            for (var row = 0; row < conversions.GetLength(0); row++)
            {
                var from = conversions[row, 0];
                if (!string.IsNullOrEmpty(from))
                {
                    result = result.Replace(from.ToLowerInvariant(), conversions[row, 1] ?? string.Empty);
                }
            }

            return result;
        }

        /// <summary>
        /// Values become keys and keys values; of several keys with one value the first is kept.
        /// </summary>
        public static Dictionary<string, string> ReverseDictionaryItemsAndRemoveDuplicates(IDictionary<string, string> dictionary)
        {
            var comparer = (dictionary as Dictionary<string, string>)?.Comparer ?? StringComparer.OrdinalIgnoreCase;
            var reversed = new Dictionary<string, string>(comparer);
            if (dictionary == null)
            {
                return reversed;
            }

            foreach (var pair in dictionary)
            {
                if (pair.Value != null && !reversed.ContainsKey(pair.Value))
                {
                    reversed.Add(pair.Value, pair.Key);
                }
            }

            return reversed;
        }

        /// <summary>
        /// Splits on the separators except inside double quotes; the quotes are removed and empty
        /// parts dropped: a "b c" d gives a, b c, d.
        /// </summary>
        public static List<string> SplitQuoted(string text, params char[] separators)
        {
            var parts = new List<string>();
            if (string.IsNullOrEmpty(text))
            {
                return parts;
            }

            separators = separators == null || separators.Length == 0 ? new[] { ' ' } : separators;
            var current = new StringBuilder();
            var inQuotes = false;
            foreach (var c in text)
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (!inQuotes && separators.Contains(c))
                {
                    if (current.Length > 0)
                    {
                        parts.Add(current.ToString());
                        current.Clear();
                    }
                }
                else
                {
                    current.Append(c);
                }
            }

            if (current.Length > 0)
            {
                parts.Add(current.ToString());
            }

            return parts;
        }

        /// <summary>
        /// Pieces of at most maxLength characters, cut at the last line break or space inside the
        /// limit where there is one.
        /// </summary>
        public static List<string> SplitString(string text, int maxLength)
        {
            var parts = new List<string>();
            if (string.IsNullOrEmpty(text))
            {
                return parts;
            }

            if (maxLength <= 0)
            {
                parts.Add(text);
                return parts;
            }

            var start = 0;
            while (start < text.Length)
            {
                var length = Math.Min(maxLength, text.Length - start);
                if (start + length < text.Length)
                {
                    var cut = text.LastIndexOfAny(new[] { '\n', ' ' }, start + length - 1, length);
                    if (cut > start)
                    {
                        length = cut - start + 1;
                    }
                }

                parts.Add(text.Substring(start, length));
                start += length;
            }

            return parts;
        }

        /// <summary>
        /// The minutes of an iCalendar duration, signed ("-PT15M" gives -15, "P1DT2H" gives 1560);
        /// text that is no duration gives int.MaxValue.
        /// </summary>
        public static int ExtractTimeMins(string duration)
        {
            if (string.IsNullOrWhiteSpace(duration))
            {
                return int.MaxValue;
            }

            var match = DurationRegex.Match(duration.Trim());
            if (!match.Success || duration.Trim().TrimStart('+', '-').Length <= 1)
            {
                return int.MaxValue;
            }

            long Part(string name) => match.Groups[name].Success ? long.Parse(match.Groups[name].Value, CultureInfo.InvariantCulture) : 0;

            var minutes = Part("w") * 7 * 24 * 60 + Part("d") * 24 * 60 + Part("h") * 60 + Part("m") + Part("s") / 60;
            if (minutes >= int.MaxValue)
            {
                return int.MaxValue;
            }

            return match.Groups["sign"].Value == "-" ? -(int)minutes : (int)minutes;
        }

        /// <summary>
        /// An Exchange category name: ',' and ';' (list separators there) become spaces, the ends
        /// are trimmed and the name cut to 255 characters.
        /// </summary>
        public static string GetValidExchangeCategory(this string category)
        {
            if (string.IsNullOrEmpty(category))
            {
                return category;
            }

            return Truncate(category.Replace(',', ' ').Replace(';', ' ').Trim(), 255);
        }

        /// <summary>
        /// Each label made a valid category; empty ones dropped and duplicates (not case sensitive)
        /// kept once.
        /// </summary>
        public static string[] GetValidExchangeCategories(IEnumerable<string> categories)
        {
            if (categories == null)
            {
                return new string[0];
            }

            return categories.Select(GetValidExchangeCategory).Where(c => !string.IsNullOrEmpty(c))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        /// <summary>
        /// The IMAP component's error log is long: the lines that report the failure (server NO or
        /// BAD answers, lines naming an error or failure) are kept, joined with spaces; with none,
        /// the last non-empty line.
        /// </summary>
        public static string GetFormattedImapErrorMessage(string lastErrorText)
        {
            if (string.IsNullOrWhiteSpace(lastErrorText))
            {
                return string.Empty;
            }

            var lines = lastErrorText.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            var relevant = lines.Where(l =>
                    Regex.IsMatch(l, @"\b(NO|BAD)\b") ||
                    l.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    l.IndexOf("fail", StringComparison.OrdinalIgnoreCase) >= 0)
                .Distinct().ToList();

            var message = relevant.Count > 0 ? string.Join(" ", relevant) : lines.LastOrDefault() ?? string.Empty;
            return Truncate(message, 2000);
        }

        /// <summary>
        /// Quoted-printable text decoded with the charset given (UTF-8 when null): soft line breaks
        /// are joined and =XX bytes decoded; then each replacement pair is applied.
        /// </summary>
        public static string DecodeQuotedPrintable(string content, Encoding encoding, List<KeyValuePair<string, string>> replacementPairs)
        {
            if (content == null)
            {
                return null;
            }

            encoding = encoding ?? Encoding.UTF8;
            var bytes = new List<byte>(content.Length);
            for (var i = 0; i < content.Length; i++)
            {
                var c = content[i];
                if (c == '=' && i + 1 < content.Length)
                {
                    if (content[i + 1] == '\r' || content[i + 1] == '\n')
                    {
                        i += content[i + 1] == '\r' && i + 2 < content.Length && content[i + 2] == '\n' ? 2 : 1;
                        continue;
                    }

                    if (i + 2 < content.Length && byte.TryParse(content.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    {
                        bytes.Add(b);
                        i += 2;
                        continue;
                    }
                }

                bytes.AddRange(encoding.GetBytes(new[] { c }));
            }

            var result = encoding.GetString(bytes.ToArray());
            if (replacementPairs != null)
            {
                foreach (var pair in replacementPairs.Where(p => !string.IsNullOrEmpty(p.Key)))
                {
                    result = result.Replace(pair.Key, pair.Value ?? string.Empty);
                }
            }

            return result;
        }
    }
}
