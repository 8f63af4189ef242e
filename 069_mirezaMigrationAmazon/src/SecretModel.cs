namespace mireza.Migration.Amazon
{
    /// <summary>
    /// Defines the structure expected in AWS Secrets.
    /// </summary>
    public class SecretModel
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="SecretModel" /> class.
        /// </summary>
        public SecretModel()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the secret key in form of access id and access key. Example:
        /// <code> akiaiosfodnn7example:SECRET_ACCESS_KEY_PLACEHOLDER</code>
        /// <code>akiaiosfodnn7example:base64 encoded key</code>
        /// </summary>
        /// <remarks>
        /// Generate Access Keys from AWS Console -> Users -> User Name -> Security Credentials
        /// Copy output and add in Secrets as described above values separated by : (colon)
        /// </remarks>
        /// <value>The secret key.</value>
        public string SecretKey { get; set; }

        /// <summary>
        /// Gets or sets the encryption key to encrypt and decrypt backup
        /// </summary>
        /// <remarks>This is an alternate way to pass encryption key on top of what is in ENVIRONMENT VARIABLES </remarks>
        public string EncryptionKey { get; set; }

        #endregion Public Properties
    }
}
