/*
 * Holds a PKCE code verifier and challenge per user email through InternalBase, with the email as
 * the record id. Locker is a free string that DropboxDatabaseHelper fills with a new GUID on each
 * save. Save always calls base.Save(true), and Clear does nothing without a _dbAccess.
 */
namespace mireza.Migration.Core
{
    public class DropboxPKCE: InternalBase
    {
        private string _codeVerifier;
        private string _codeChallenge;
        private string _locker;

        public DropboxPKCE(Configuration configuration, string userEmail) : base(configuration, userEmail)
        {
            _id = userEmail;
        }
        public DropboxPKCE() : base()
        {
        }

        public string CodeVerifier
        {
            get => _codeVerifier;
            set => _codeVerifier = value;
        }

        public string CodeChallenge
        {
            get => _codeChallenge;
            set => _codeChallenge = value;
        }

        public string Locker
        {
            get => _locker;
            set => _locker = value;
        }

        public override bool Save()
        {
            return base.Save(true);
        }

        public void Clear()
        {
            if (_dbAccess != null)
            {
                _dbAccess.Clear();
            }
        }
    }
}
