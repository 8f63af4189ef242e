using System.Text;
using System.Text.RegularExpressions;

namespace mireza.Common
{
    /// <summary>
    /// String helpers shared by every part: e-mail addresses, hashes and hex, files and MIME
    /// types, XML and HTML, headers, replacement tables and the encryption of stored settings.
    /// Methods taking a string first can also be called as extension methods.
    /// </summary>
    public static partial class StringUtil
    {
        /// <summary>
        /// One address, local part @ domain with a dot; use it with RegexOptions.IgnoreCase.
        /// </summary>
        public const string BaseEmailPattern = @"[A-Z0-9!#$%&'*+/=?^_`{|}~.-]+@[A-Z0-9](?:[A-Z0-9-]*[A-Z0-9])?(?:\.[A-Z0-9](?:[A-Z0-9-]*[A-Z0-9])?)+";

        private static readonly Regex EmailRegex = new Regex("^" + BaseEmailPattern + "$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex ContainedEmailRegex = new Regex(BaseEmailPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex BracketedEmailRegex = new Regex("<(" + BaseEmailPattern + ")>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex NtAccountRegex = new Regex(@"^[^\\/:*?""<>|\s]+\\[^\\/:*?""<>|]+$", RegexOptions.Compiled);

        /// <summary>
        /// The whole text, spaces around it ignored, is one address.
        /// </summary>
        public static bool IsValidEmail(this string address)
        {
            return !string.IsNullOrWhiteSpace(address) && EmailRegex.IsMatch(address.Trim());
        }

        /// <summary>
        /// An address appears somewhere in the text.
        /// </summary>
        public static bool ContainsValidEmail(this string text)
        {
            return !string.IsNullOrEmpty(text) && ContainedEmailRegex.IsMatch(text);
        }

        /// <summary>
        /// Finds an address written in angle brackets, as in "Name &lt;a@b.com&gt;".
        /// </summary>
        public static bool ContainsValidBracketedEmail(string text, out string emailAddress)
        {
            emailAddress = null;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            var match = BracketedEmailRegex.Match(text);
            if (!match.Success)
            {
                return false;
            }

            emailAddress = match.Groups[1].Value;
            return true;
        }

        /// <summary>
        /// The address inside the text: the bracketed one first, else the first one found. With no
        /// address, the text comes back unchanged, or null when emptyIfNotFound is set.
        /// </summary>
        public static string ExtractEmailAddress(this string text, bool emptyIfNotFound = false)
        {
            if (string.IsNullOrEmpty(text))
            {
                return emptyIfNotFound ? null : text;
            }

            if (ContainsValidBracketedEmail(text, out var bracketed))
            {
                return bracketed;
            }

            var match = ContainedEmailRegex.Match(text);
            if (match.Success)
            {
                return match.Value.Trim('\'', '"');
            }

            return emptyIfNotFound ? null : text.Trim();
        }

        /// <summary>
        /// The part before the last '@'; text without '@' comes back whole.
        /// </summary>
        public static string GetEmailNamePart(this string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return address;
            }

            var at = address.LastIndexOf('@');
            return at < 0 ? address : address.Substring(0, at);
        }

        /// <summary>
        /// The part after the last '@', or an empty string when there is none.
        /// </summary>
        public static string GetEmailDomainPart(this string address)
        {
            return GetEmailDomainPart(address, out _);
        }

        /// <summary>
        /// As GetEmailDomainPart; isValid tells whether the whole text is a valid address.
        /// </summary>
        public static string GetEmailDomainPart(this string address, out bool isValid)
        {
            isValid = IsValidEmail(address);
            if (string.IsNullOrEmpty(address))
            {
                return string.Empty;
            }

            var at = address.LastIndexOf('@');
            return at < 0 ? string.Empty : address.Substring(at + 1).Trim();
        }

        /// <summary>
        /// Null and empty count as equal; otherwise compared without regard to case.
        /// </summary>
        public static bool EqualsWithNullHandling(this string first, string second)
        {
            if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
            {
                return string.IsNullOrEmpty(first) && string.IsNullOrEmpty(second);
            }

            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A recipient may carry its response status after the address ("a@b.com;ACCEPTED",
        /// "a@b.com (Tentative)", "Name &lt;a@b.com&gt;"): only the address is kept.
        /// </summary>
        public static string StripAttendeeStatusFromRecipient(this string recipient)
        {
            if (string.IsNullOrEmpty(recipient))
            {
                return recipient;
            }

            var value = recipient;
            var cut = value.IndexOfAny(new[] { ';', '|' });
            if (cut >= 0)
            {
                value = value.Substring(0, cut);
            }

            var paren = value.IndexOfAny(new[] { '(', '[' });
            if (paren > 0)
            {
                value = value.Substring(0, paren);
            }

            value = value.Trim();
            return ContainsValidBracketedEmail(value, out var bracketed) ? bracketed : value;
        }

        /// <summary>
        /// A Windows account written DOMAIN\user.
        /// </summary>
        public static bool IsValidNTAccount(this string account)
        {
            return !string.IsNullOrWhiteSpace(account) && NtAccountRegex.IsMatch(account.Trim());
        }

        /// <summary>
        /// Makes a user id safe as a file name: characters a file name cannot hold become '_'.
        /// </summary>
        public static string SanitiseUserId(this string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return userId;
            }

            var invalid = Path.GetInvalidFileNameChars();
            var chars = userId.Trim().Select(c => invalid.Contains(c) ? '_' : c).ToArray();
            return new string(chars);
        }

        /// <summary>
        /// Quotes for an OData filter literal: a single quote is doubled.
        /// </summary>
        public static string EscapeText(this string text)
        {
            return text?.Replace("'", "''");
        }

        /// <summary>
        /// Makes text safe inside a single-quoted PowerShell string: a single quote (also the
        /// typographic ones PowerShell treats alike) is doubled.
        /// </summary>
        public static string EscapePs(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var builder = new StringBuilder(text.Length + 8);
            foreach (var c in text)
            {
                builder.Append(c);
                if (c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201A' || c == '\u201B')
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }
    }
}
