/*
 * Compresses and decompresses whole byte arrays.
 */
namespace Pridavex.Core.Services.Cryptography;

public interface ICompression
{
    byte[] Compress(byte[] input);

    byte[] Decompress(byte[] input);
}
