/*
 * Decrypts a push response in two layers to fill a RequestorInfoModel. The payload is first opened
 * with the account's private key. That result is base64url-decoded and opened again with the
 * account's service key. The JSON inside is then deserialized.
 */
using System.Text;
using Pridavex.Core.Services;
using Pridavex.Core.Services.Cryptography;
using Pridavex.Core.Infrastructure.Helpers;
using Newtonsoft.Json;
using Pridavex.Core.Interfaces.Cryptography;

namespace Pridavex.Core.ApiModels;

public class AccountResponseModel
{
	[JsonProperty("payload")]
	public string? Payload { get; set; }

	[JsonProperty("account")]
	public string? AccountHash { get; set; }

	public RequestorInfoModel? InfoModel { get; set; }


	public void PopulateFromPayload(PushDataStorage storage, ICryptographyService cryptographyService)
	{
		// firstly should decode access key with private local key
		var privateKey = storage.GetPrivateKey(AccountHash);

		using (RSAKeyBase key = cryptographyService.CreatePrivateKeyInstance(privateKey))
		{
			var message = JWE.Decode(Payload, key);
			// The first layer's result is the base64url text for the second layer; surrounding
			// quotes are stripped so it decodes, e.g. "abc" becomes abc.
			message = message.Replace("\"", string.Empty).Trim();

			// after secondly we can decode payload with our service key
			var serviceKey = storage.GetServiceKey(AccountHash);

			using (RSAKeyBase publicKey = cryptographyService.CreatePublicKeyInstance(serviceKey))
			{
				var b = RSAKeyBase.FromBase64Url(message);
				var encoded = Encoding.UTF8.GetString(b);

				var info = JWE.Decode(encoded, publicKey);

				InfoModel = SerializeHelper.DeserializeObject<RequestorInfoModel>(info);

				// The hash is copied from the outer model and overwrites any account value the
				// inner JSON carried.
				InfoModel.AccontHash = AccountHash;
			}
		}
	}
}
