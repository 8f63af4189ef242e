/*
 * Finds a UserConfiguration from a user reference string. It uses a case-insensitive dictionary
 * that is built from the static AllUsers list on the first lookup. Each user's ObjectRef may hold
 * several references separated by semicolons.
 */
namespace mireza.Migration.Core
{
    using System;
    using System.Collections.Generic;

    public class UserCache
    {
        /// <summary>
        /// Must be filled before the first lookup, because the mapping is built once and changes
        /// made to this list afterwards are ignored.
        /// </summary>
        public static List<UserConfiguration> AllUsers { get; set; } = new List<UserConfiguration>();

        private static Dictionary<string, UserConfiguration> userMapping;

        /// <summary>
        /// A null reference returns null without building the mapping. An exact lowercase match is
        /// tried first, then, if useEmailNamePart is set, the email name part.
        /// </summary>
        public static UserConfiguration LocateUserFromObjectRef(string userObjectRef, bool useEmailNamePart = false)
        {
            if (userObjectRef == null)
            {
                return null;
            }

            if (userMapping == null)
            {
                PopulateUserMapping();
            }

            userObjectRef = userObjectRef.ToLowerInvariant();

            if (userMapping.ContainsKey(userObjectRef))
            {
                return userMapping[userObjectRef];
            }

            if (useEmailNamePart)
            {
                string emailName = mireza.Common.StringUtil.GetEmailNamePart(userObjectRef);
                if (userMapping.ContainsKey(emailName))
                {
                    return userMapping[emailName];
                }
            }

            return null;
        }

        private static void PopulateUserMapping()
        {
            userMapping = new Dictionary<string, UserConfiguration>();
            // A null AllUsers leaves an empty mapping, so every later lookup returns null.
            if (AllUsers != null)
            {
                foreach (UserConfiguration user in AllUsers)
                {
                    if (!string.IsNullOrEmpty(user.ObjectRef))
                    {
                        foreach (string ax in user.ObjectRef.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (!userMapping.ContainsKey(ax.ToLowerInvariant()))
                            {
                                userMapping.Add(ax.ToLowerInvariant(), user);
                            }
                        }
                    }
                }
            }
        }
    }
}
