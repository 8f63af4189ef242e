namespace mireza.Migration.SharePoint.O365Group
{
    /// <summary>
    /// Class TeamsUrlResolver.
    /// </summary>
    public static class TeamsUrlResolver
    {
        /// <summary>
        /// The replace sets
        /// </summary>
        private static string[,] replaceSets = new string[,]
        {
            { "#", "%23" },
        };

        /// <summary>
        /// Encodes the reference URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>System.String.</returns>
        public static string EncodeReferenceUrl(string url)
        {
            // Each pair is applied as a plain string replace, so "a#b" becomes "a%23b"; other
            // characters are left as they are.
            string result = url;
            for (int i = replaceSets.GetLength(0) - 1; i >= 0; i--)
            {
                result = result.Replace(replaceSets[i, 0], replaceSets[i, 1]);
            }

            return result;
        }
    }
}
