/*
 * Signs a hash and checks a signature, using a hash algorithm chosen by name.
 */
namespace Pridavex.Core.Interfaces.Cryptography;

public interface ISignatureFormatter
{
	void SetHashAlgorithm(string algorithm);

	byte[] CreateSignature(byte[] hash);

	bool VerifySignature(byte[] hash, byte[] signature);
}
