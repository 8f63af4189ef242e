/*
 * Finds user configurations by object reference through a lowercase-keyed dictionary built from
 * the static AllUsers list. The dictionary is built on the first lookup only, so later changes to
 * AllUsers are not seen by lookups.
 */
using mireza.Common;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class UserCache
    {
        private static List<UserConfiguration> allUsers = new List<UserConfiguration>();
        public static List<UserConfiguration> AllUsers { get { return allUsers; } set { allUsers = value; } }

        private static Dictionary<string, UserConfiguration> userCacheForNameLookup;

        /// <summary>
        /// A null reference returns null before any cache is built. Otherwise the lowercased
        /// reference is matched exactly, and only if that fails and useEmailNamePart is set is its
        /// email name part tried.
        /// </summary>
        public static UserConfiguration LocateUserFromObjectRef(string userObjectRef, bool useEmailNamePart = false)
        {
            if (userObjectRef == null) return null;

            if (userCacheForNameLookup == null) RefreshUserCache();
            userObjectRef = userObjectRef.ToLowerInvariant();
            if (userCacheForNameLookup.ContainsKey(userObjectRef))
            {
                return userCacheForNameLookup[userObjectRef];
            }
            if (useEmailNamePart)
            {
                var emailNamePart = StringUtil.GetEmailNamePart(userObjectRef);
                if (userCacheForNameLookup.ContainsKey(emailNamePart))
                {
                    return userCacheForNameLookup[emailNamePart];
                }
            }
            return null;
        }

        private static void RefreshUserCache()
        {
            userCacheForNameLookup = new Dictionary<string, UserConfiguration>();
            // With AllUsers null the dictionary stays empty, so every lookup returns null.
            if (allUsers != null)
            {
                foreach (UserConfiguration userConfiguration in allUsers)
                {
                    if (userConfiguration.ObjectRef != null && userConfiguration.ObjectRef != "")
                    {
                        // One ObjectRef can carry several keys split on ';' with empty pieces
                        // dropped, so "a;;B" yields keys "a" and "b".
                        var objectKeys = userConfiguration.ObjectRef.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (var key in objectKeys)
                        {
                            // On a duplicate key the earlier user in AllUsers keeps it, and the
                            // later one is skipped instead of throwing.
                            if (!userCacheForNameLookup.ContainsKey(key.ToLowerInvariant()))
                                userCacheForNameLookup.Add(key.ToLowerInvariant(), userConfiguration);
                        }
                    }
                }
            }
        }


    }
}
