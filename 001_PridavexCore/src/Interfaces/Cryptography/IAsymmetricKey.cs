/*
 * Asymmetric key that encrypts and decrypts bytes and exposes its underlying key object.
 */
namespace Pridavex.Core.Interfaces.Cryptography;

public interface IAsymmetricKey
{
	byte[] Encrypt(byte[] data, bool padding);

	byte[] Decrypt(byte[] data, bool padding);
	public object Raw { get; }
}
