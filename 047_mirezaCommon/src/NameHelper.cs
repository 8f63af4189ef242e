namespace mireza.Common
{
    /// <summary>
    /// A person's forename and surname; IsEmpty when neither is known.
    /// </summary>
    public class NameParts
    {
        public NameParts(string forename, string surname)
        {
            Forename = forename ?? string.Empty;
            Surname = surname ?? string.Empty;
        }

        public string Forename { get; }

        public string Surname { get; }

        public bool IsEmpty => string.IsNullOrEmpty(Forename) && string.IsNullOrEmpty(Surname);
    }

    /// <summary>
    /// Splits a display name into forename and surname.
    /// </summary>
    public static class NameHelper
    {
        /// <summary>
        /// "Smith, John" gives John / Smith; "John Paul Smith" gives "John Paul" / Smith; one word is
        /// a forename only. fromAccountName reads an account name ("john.smith", "john_smith"):
        /// dots, underscores and hyphens separate the words and each word is capitalised.
        /// </summary>
        public static NameParts GetNameParts(string name, bool fromAccountName = false)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return new NameParts(null, null);
            }

            var text = name.Trim();
            if (fromAccountName)
            {
                var at = text.IndexOf('@');
                if (at > 0)
                {
                    text = text.Substring(0, at);
                }

                text = string.Join(" ", text.Split(new[] { '.', '_', '-' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));
            }

            var comma = text.IndexOf(',');
            if (comma > 0)
            {
                return new NameParts(text.Substring(comma + 1).Trim(), text.Substring(0, comma).Trim());
            }

            var words = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 1)
            {
                return new NameParts(words[0], null);
            }

            return new NameParts(string.Join(" ", words.Take(words.Length - 1)), words[words.Length - 1]);
        }
    }
}
