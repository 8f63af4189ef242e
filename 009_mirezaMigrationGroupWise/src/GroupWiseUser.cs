/*
 * Holds a GroupWise directory entry (user, resource or resource group) that sorts by UserName. The
 * static ToUserConfiguration copies an entry into a Core.UserConfiguration. It derives the import
 * name and password and decides which item types to migrate from ObjectType.
 */
using System;

namespace mireza.Migration.GroupWise
{
    public class GroupWiseUser : IComparable
    {
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string UserName { get; set; }
        public string ObjectRef { get; set; }

        /// <summary>
        /// Entries whose type is never set are treated as users. They get a password and full mail,
        /// contact and calendar processing.
        /// </summary>
        public Core.UserType ObjectType { get; set; } = Core.UserType.User;

        public int CompareTo(object obj)
        {
            if (obj is GroupWiseUser)
            {
                // Uses string.CompareTo on UserName, so a null UserName on this instance throws
                // NullReferenceException. A null obj fails the type test and gets an
                // ArgumentException.
                return this.UserName.CompareTo(((GroupWiseUser)obj).UserName);
            }
            else
            {
                throw new ArgumentException("obj is not a GroupWiseUser object");
            }
        }

        public static Core.UserConfiguration ToUserConfiguration(Core.Configuration configuration, GroupWiseUser user)
        {
            Core.UserConfiguration userConfiguration = new Core.UserConfiguration(configuration);
            userConfiguration.ObjectType = user.ObjectType;
            userConfiguration.ExportObjectType = user.ObjectType;
            // Spaces are stripped only from the import name: "Meeting Room 1" becomes
            // "MeetingRoom1", while ExportName keeps the original.
            userConfiguration.ImportName = user.UserName.Replace(" ", "");
            userConfiguration.ExportName = user.UserName;
            userConfiguration.FamilyName = user.FamilyName;
            userConfiguration.GivenName = user.GivenName;
            userConfiguration.ObjectRef = user.ObjectRef;

            if (userConfiguration.ObjectType == Core.UserType.User)
            {
                // Only users get a generated 10-character password; every other type gets an empty
                // string.
                userConfiguration.Password = mireza.Common.PasswordGenerator.Generate(10);
            }
            else
            {
                userConfiguration.Password = string.Empty;
            }
            if (userConfiguration.ObjectType== Core.UserType.User)
            {
                userConfiguration.ProcessCalendar = true;
                userConfiguration.ProcessContacts = true;
                userConfiguration.ProcessMail = true;
            }
            else if(userConfiguration.ObjectType == Core.UserType.Resource)
            {
                userConfiguration.ProcessCalendar = true;
                userConfiguration.ProcessContacts = false;
                userConfiguration.ProcessMail = false;
            }
            else if (userConfiguration.ObjectType==Core.UserType.ResourceGroup)
            {
                // Only resource groups also clear ProcessUser. Types that match no branch keep the
                // flags set by the UserConfiguration constructor.
                userConfiguration.ProcessUser = false;
                userConfiguration.ProcessCalendar = false;
                userConfiguration.ProcessContacts = false;
                userConfiguration.ProcessMail = false;
            }
            return userConfiguration;
        }
        public GroupWiseUser()
        {
        }
    }
 }
