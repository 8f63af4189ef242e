/*
 * Holds a user's name parts, the user names used on the export and import sides, and mail
 * addresses. Users are ordered by ImportUserName alone.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class BasicUser : IComparable, IComparable<BasicUser>
    {
        private string _importUserName;
        private string _exportUserName;
        private string _mailAddress;
        /// <summary>
        /// Starts as an empty set with the default ordinal string comparer, so addresses that
        /// differ only in case are kept as separate entries. The setter can replace the whole set,
        /// including with null, and MailAddress is not kept in step with it.
        /// </summary>
        private HashSet<string> _mailAddresses = new HashSet<string>();
        private string _forename;
        private string _surname;

        public BasicUser()
        {
        }

        public string Forename
        {
            get { return _forename; }
            set { _forename = value; }
        }

        public string Surname
        {
            get { return _surname; }
            set { _surname = value; }
        }

        public string ExportUserName { get { return _exportUserName; } set { _exportUserName = value; } }

        public string ImportUserName { get { return _importUserName; } set { _importUserName = value; } }

        public string MailAddress
        {
            get
            {
                return _mailAddress;
            }
            set
            {
                _mailAddress = value;
            }
        }

        public HashSet<string> MailAddresses
        {
            get
            {
                return _mailAddresses;
            }
            set
            {
                _mailAddresses = value;
            }
        }

        /// <summary>
        /// The non-generic comparison throws ArgumentException for a null argument or one that is
        /// not a BasicUser, rather than sorting it first.
        /// </summary>
        public int CompareTo(object obj)
        {
            var user = obj as BasicUser;

            if (user == null)
            {
                throw new ArgumentException("object is not a BasicUser");
            }

            // string.CompareTo is culture-sensitive, so the order follows the current culture's
            // rules for the import names.
            return _importUserName.CompareTo(user.ImportUserName);
        }

        public int CompareTo(BasicUser user)
        {
            return _importUserName.CompareTo(user.ImportUserName);
        }
    }
}
