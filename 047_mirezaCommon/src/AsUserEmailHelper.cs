/*
 * Builds a user email address from a name and a domain, and percent-encodes text for use in URIs.
 */
using System;

namespace mireza.Common
{
    public static class AsUserEmailHelper
    {

        public static string ImportExportAsEmailAddress(this string importExportName, string importExportDomain, bool isTeamSite = false)
        {
            if (string.IsNullOrWhiteSpace(importExportName))
                throw new ArgumentNullException("importExportName");

            if (string.IsNullOrWhiteSpace(importExportDomain))
                throw new ArgumentNullException("importExportDomain");

            if (StringUtil.IsValidEmail(importExportName))
                return importExportName;

            string newValue = importExportName + "@" + importExportDomain;

            // Team sites accept the joined value even when it fails validation; for anyone else an
            // invalid result throws.
            if ((!StringUtil.IsValidEmail(newValue)) && !isTeamSite)
                throw new InvalidEmailException(newValue + " is not a valid email");

            return newValue;
        }

        /// <summary>
        /// The text with every character other than an ASCII letter or digit percent-encoded as its
        /// UTF-8 bytes, e.g. "export_as" gives "export%5Fas".
        /// </summary>
        public static string UriEncodedValueForNonAllowedChars(string value)
        {
            var sb = new System.Text.StringBuilder();
            // Null input yields an empty string instead of an exception.
            foreach (var c in value ?? string.Empty)
            {
                if (c < 128 && char.IsLetterOrDigit(c))
                    sb.Append(c);
                else
                    foreach (var b in System.Text.Encoding.UTF8.GetBytes(c.ToString()))
                        sb.Append('%').Append(b.ToString("X2"));
            }

            return sb.ToString();
        }
    }
}
