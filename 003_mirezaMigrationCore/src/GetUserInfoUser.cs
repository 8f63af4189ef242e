namespace mireza.Migration.Core
{
    /// <summary>
    ///  Represents the account information for a domain user
    /// </summary>
    public class GetUserInfoUser
    {
        private int _id;

        private string _sid;

        private string _name;

        private string _loginName;

        private string _email;

        private string _notes;

        private bool _isSiteAdmin;

        private bool _isDomainGroup;

        /// <summary>
        /// Gets or sets the id of a user information
        /// </summary>
        public int Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Gets or sets the SID of a user information
        /// </summary>
        public string Sid
        {
            get
            {
                return _sid;
            }

            set
            {
                _sid = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of a user information
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets the login name of a user information
        /// </summary>
        public string LoginName
        {
            get
            {
                return _loginName;
            }

            set
            {
                _loginName = value;
            }
        }

        /// <summary>
        /// Gets or sets the email of a user information
        /// </summary>
        public string Email
        {
            get
            {
                return _email;
            }

            set
            {
                _email = value;
            }
        }

        /// <summary>
        /// Gets or sets the notes of a user information
        /// </summary>
        public string Notes
        {
            get
            {
                return _notes;
            }

            set
            {
                _notes = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a user information is SiteAdmin
        /// </summary>
        public bool IsSiteAdmin
        {
            get
            {
                return _isSiteAdmin;
            }

            set
            {
                _isSiteAdmin = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a group is DomainGroup
        /// </summary>
        public bool IsDomainGroup
        {
            get
            {
                return _isDomainGroup;
            }

            set
            {
                _isDomainGroup = value;
            }
        }
    }
}
