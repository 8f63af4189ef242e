/*
 * Turns text into search tokens derived with a public key and joins them into a single string;
 * null or empty text returns null.
 */
namespace Torletra.MailMigration.Models
{
    using System.Text;
    using EncryptedSearch;

    public static class IndexableTextTokensGenerator
    {
        public static string GenerateSearchTokens(string text, byte[] publicKeyBytes)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            var tokens = EncryptedSearchManager.Instance.GenerateSearchTokens(text, publicKeyBytes);

            var tokenCount = 0;
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var token in tokens)
            {
                // Each token is followed by a space, or by CRLF after every 14th, so 30 tokens
                // break after tokens 14 and 28 and end with a space.
                tokenCount++;
                stringBuilder.Append(token);

                // Put a newline into string every 14 tokens
                stringBuilder.Append((tokenCount % 14 == 0) ? "\r\n" : " ");
            }

            return stringBuilder.ToString();
        }
    }
}
