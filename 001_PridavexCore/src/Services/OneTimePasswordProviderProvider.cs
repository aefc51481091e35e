using Pridavex.Core.Services.Cryptography;
using Pridavex.Core.Services.Interfaces;

namespace Pridavex.Core.Services
{
	public class OneTimePasswordProviderProvider: IOneTimePasswordProvider
	{
		/// <summary>
		/// The returned string has no zero padding, so any leading zeros of the code are lost.
		/// </summary>
		public string GetCode(string secretKey, int timeInterval, int codeLength)
		{
			var oneTimePassword = new OneTimePassword(secretKey,timeInterval, codeLength);
			var code = oneTimePassword.GetCode();
			return code.ToString();
		}

		/// <summary>
		/// Parameters come in a different order from the string-key overload: code length before
		/// time.
		/// </summary>
		public string GetCode(byte[] secretKey, int codeLength, long time)
		{
			var oneTimePassword = new OneTimePassword(secretKey, codeLength, time);
			var code = oneTimePassword.GetCode();
			return code.ToString();
		}
		
	}
}
