using Pridavex.Core.Services.Cryptography;
using Pridavex.Core.Services.Interfaces;

namespace Pridavex.Core.Services
{
	public class OneTimePasswordProvider: IOneTimePasswordProvider
	{
		/// <summary>
		/// The returned string is zero padded to the code length, so leading zeros are kept.
		/// </summary>
		public string GetCode(string secretKey, int codeLength, int timeInterval)
		{
			var oneTimePassword = new OneTimePassword(secretKey, codeLength, timeInterval);
			var code = oneTimePassword.GetCode();
			return code.ToString().PadLeft(codeLength, '0');
		}

		/// <summary>
		/// Code length comes before the counter, as in the string-key overload; the code is zero
		/// padded the same way.
		/// </summary>
		public string GetCode(byte[] secretKey, int codeLength, long counter)
		{
			var oneTimePassword = new OneTimePassword(secretKey, codeLength, counter);
			var code = oneTimePassword.GetCode();
			return code.ToString().PadLeft(codeLength, '0');
		}
		
	}
}
