/*
 * Per-email InternalBase record holding a PKCE code verifier and its challenge, with Id set to the
 * email so one pair is kept per user. Unlike the OAuth cache, these strings start as null. Save
 * always forwards true to the base save.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class DropboxPKCE : InternalBase
    {
        public DropboxPKCE(Configuration configuration, string userEmail) : base(configuration, userEmail)
        {
            Id = userEmail;
        }

        public DropboxPKCE()
        { }


        private string _codeVerifier;

        public string CodeVerifier
        {
            get => _codeVerifier;
            set => _codeVerifier = value;
        }

        private string _codeChallenge;

        public string CodeChallenge
        {
            get => _codeChallenge;
            set => _codeChallenge = value;
        }

        public override bool Save()
        {
            return base.Save(true);
        }

        public void Clear()
        {
            // Clear is a no-op when no database access is attached.
            if (_dbAccess != null)
            {
                _dbAccess.Clear();
            }
        }

        private string _locker;


        /// <summary>
        /// DropboxDatabaseHelper fills this with a new GUID on every save.
        /// </summary>
        public string Locker
        {
            get => _locker;
            set => _locker = value;
        }
    }
}
