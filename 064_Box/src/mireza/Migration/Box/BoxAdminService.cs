/*
 * Lists Box users and turns each into a migration user configuration. The constructor stores the
 * configuration and builds one BoxServiceReader from the passed ids, client credentials and admin
 * email. GetUserList calls the reader's GetUsers with 1000 and null, lowercases each login for the
 * export name and its email name part for the import name, and splits the display name into given
 * and family names. Each entry enables only user and document processing and gets a password from
 * PasswordGenerator.Generate(10).
 */
namespace mireza.Migration.Box
{
    public class BoxAdminService
    {
        private readonly BoxServiceReader serviceReader;

        private readonly mireza.Migration.Core.Configuration configuration;

        public BoxAdminService(mireza.Migration.Core.Configuration configuration, string userId, string userEmail, string clientId, string clientSecret, string adminEmail)
        {
            this.configuration = configuration;
            serviceReader = new BoxServiceReader(this.configuration, userId, userEmail, clientId, clientSecret, adminEmail);
        }

        public System.Collections.Generic.List<mireza.Migration.Core.UserConfiguration> GetUserList()
        {
            System.Collections.Generic.List<mireza.Migration.Core.UserConfiguration> users = new System.Collections.Generic.List<mireza.Migration.Core.UserConfiguration>();
            foreach (mireza.Migration.Box.Models.BoxUser user in serviceReader.GetUsers(1000, null))
            {
                string givenName;
                string familyName;
                SplitName(user.Name, out givenName, out familyName);
                // A user with a null Login makes ToLowerInvariant throw, which ends the whole
                // listing.
                users.Add(new mireza.Migration.Core.UserConfiguration(configuration) {ExportName = user.Login.ToLowerInvariant(), ImportName = mireza.Common.StringUtil.GetEmailNamePart(user.Login).ToLowerInvariant(), GivenName = givenName, FamilyName = familyName, ObjectType = mireza.Migration.Core.UserType.User, ExportObjectType = mireza.Migration.Core.UserType.User, ProcessMail = false, ProcessCalendar = false, ProcessContacts = false, ProcessUser = true, ProcessDocuments = true, Password = mireza.Common.PasswordGenerator.Generate(10)});
            }
            return users;
        }

        /// <summary>
        /// Splits on single spaces: the first word is the given name and the rest form the family
        /// name, so "Ana Maria" gives "Ana" and "Maria", while "Ana" alone falls back to the
        /// resolved default for the family name.
        /// </summary>
        private void SplitName(string name, out string givenName, out string familyName)
        {
            // Both parts get the same resolved default when there is no name to split.
            if (string.IsNullOrEmpty(name))
            {
                givenName = StringResolver.Resolve(-1449159171);
                familyName = StringResolver.Resolve(-1449159171);
                return;
            }
            string[] parts = name.Split(new char[] {' '});
            if (parts.Length >= 0)
            {
                givenName = parts[0];
                // The filter drops index 0, and the join result is trimmed; the delegate is
                // created on first use and kept in a static field for later calls.
                familyName = string.Join(StringResolver.Resolve(-1449159217), System.Linq.Enumerable.Where(parts, WordFilterCache.FilterDelegate ?? (WordFilterCache.FilterDelegate = new System.Func<string, int, bool>(WordFilterCache.Instance.IsNotFirstWord)))).Trim();
                familyName = string.IsNullOrEmpty(familyName) ? StringResolver.Resolve(-1449159171) : familyName;
                return;
            }
            givenName = StringResolver.Resolve(-1449159171);
            familyName = StringResolver.Resolve(-1449159171);
        }

        [System.Serializable]
        private sealed class WordFilterCache
        {
            public static System.Func<string, int, bool> FilterDelegate;

            public static readonly BoxAdminService.WordFilterCache Instance = new BoxAdminService.WordFilterCache();

            public WordFilterCache()
            {
            }

            /// <summary>
            /// True for every word after the first.
            /// </summary>
            internal bool IsNotFirstWord(string word, int index)
            {
                return index >= 1;
            }
        }
    }
}
