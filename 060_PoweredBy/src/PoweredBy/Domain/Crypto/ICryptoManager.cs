/*
 * Declares a single data re-encryption operation that returns a bool.
 */
namespace PoweredBy.Domain.Crypto;

public interface ICryptoManager
{
	bool ReEncryptData();
}
