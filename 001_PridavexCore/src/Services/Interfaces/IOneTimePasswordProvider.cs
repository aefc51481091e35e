/*
 * Makes one-time codes from a base32 secret and time step, or from raw secret bytes and a counter.
 */
namespace Pridavex.Core.Services.Interfaces;

public interface IOneTimePasswordProvider
{
	string GetCode(string base32Secret, int digits, int timeInterval);
	string GetCode(byte[] secret, int digits, long counter);
}
