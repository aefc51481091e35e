/*
 * Creates RSA key objects from key strings or by key size, and makes random identifiers of a given
 * length.
 */
namespace Pridavex.Core.Interfaces.Cryptography;

public interface ICryptographyService
{
	string GenerateRandomIdentifier(int length);

	RSAKeyBase CreatePrivateKeyInstance(string privateKey);

	RSAKeyBase CreatePublicKeyInstance(string publicKey);

	RSAKeyBase GenerateKey(int keySize);
}
