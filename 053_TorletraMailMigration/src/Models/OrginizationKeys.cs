/*
 * Immutable pair of an organization public key and its fingerprint; either may be null when the
 * lookup found no key.
 */
namespace Torletra.MailMigration.Models
{
    public class OrginizationKeys
    {
        public OrginizationKeys(string publicKey, string publicKeyFingerPrint)
        {
            PublicKey = publicKey;
            PublicKeyFingerPrint = publicKeyFingerPrint;
        }

        public string PublicKey { get; }

        public string PublicKeyFingerPrint { get; }
    }
}
