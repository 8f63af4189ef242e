namespace mireza.Common
{
    public static class StringCaseExtensions
    {
        /// <summary>
        /// The text with its first letter in lower case ("DisplayName" -> "displayName"); a leading
        /// run of capitals is lowered up to the last one before a lower-case letter ("URLPath" -> "urlPath").
        /// </summary>
        public static string ToCamelCase(this string value)
        {
            if (string.IsNullOrEmpty(value) || !char.IsUpper(value[0]))
            {
                return value;
            }

            var chars = value.ToCharArray();
            for (var i = 0; i < chars.Length && char.IsUpper(chars[i]); i++)
            {
                if (i > 0 && i + 1 < chars.Length && !char.IsUpper(chars[i + 1]))
                {
                    break;
                }

                chars[i] = char.ToLowerInvariant(chars[i]);
            }

            return new string(chars);
        }
    }
}
