/*
 * Carries a user's names and mail addresses for export and import.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class BasicUser : IComparable, IComparable<BasicUser>
    {
        #region Public properties

        public string Forename { get; set; }

        public string Surname { get; set; }

        public string ExportUserName { get; set; }

        public string ImportUserName { get; set; }

        public string MailAddress { get; set; }

        /// <summary>
        /// Initialised empty, so it can be added to without a null check.
        /// </summary>
        public HashSet<string> MailAddresses { get; set; } = new HashSet<string>();
        #endregion

        #region Public methods

        /// <summary>
        /// Both overloads sort by ImportUserName using culture-sensitive string comparison. A null
        /// ImportUserName on this instance throws. A non-BasicUser argument throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is BasicUser)
                return ImportUserName.CompareTo(((BasicUser)obj).ImportUserName);

            throw new ArgumentException("o is not an BasicUser");
        }

        public int CompareTo(BasicUser user)
        {
            return ImportUserName.CompareTo(user.ImportUserName);
        }
        #endregion
    }
}
