namespace PoweredBy.Common.EncryptionManager
{
    /// <summary>
    /// Encrypts and decrypts the JSON settings stored with a platform connection.
    /// </summary>
    public interface IConnectionEncryption
    {
        string Encrypt(string plainText);

        string Decrypt(string cipherText);

        string Decrypt(string cipherText, string entropy);
    }
}
