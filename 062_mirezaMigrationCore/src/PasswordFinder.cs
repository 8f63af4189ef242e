/*
 * Supplies a fixed password, as chars, to BouncyCastle's OpenSsl reading code through
 * IPasswordFinder.
 */
namespace mireza.Migration.Core
{
    using Org.BouncyCastle.OpenSsl;

    public class PasswordFinder : IPasswordFinder
    {
        #region Private Properties

        private string Password { get; }

        #endregion

        #region Public Constructors

        public PasswordFinder(string password)
        {
            Password = password;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a fresh array on each call; a null password makes this throw.
        /// </summary>
        public char[] GetPassword()
        {
            return Password.ToCharArray();
        }

        #endregion
    }
}
