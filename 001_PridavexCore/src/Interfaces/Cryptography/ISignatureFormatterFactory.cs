/*
 * Makes signature formatters for a key and computes hashes of data.
 */
namespace Pridavex.Core.Interfaces.Cryptography;

public interface ISignatureFormatterFactory
{
	ISignatureFormatter Create(IAsymmetricKey key);
	byte[] ComputeHash(byte[] data);
}
