using Pridavex.Core.Diagnostics;
using Pridavex.Core.Entity.DB;
using Pridavex.Core.Entity;
using Pridavex.Core.Enums;
using Pridavex.Core.Helpers;
using Pridavex.Core.Resources;
using Pridavex.Core.Services.Interfaces;
using System.Text.RegularExpressions;
using Pridavex.Core.Infrastructure;
using Pridavex.Core.Services.PromptService.Configs;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Pridavex.Core.Infrastructure.Helpers;

namespace Pridavex.Core.Services
{
	public class TokenService : ITokenService
	{
		private static readonly ILogger Log = CoreLoggerFactory.Default.CreateLogger<TokenService>();

		/// <summary>
		/// Image key used when the link has no issuer parameter.
		/// </summary>
		public static string DefaultIssuerImageName = "icon_person";

		/// <summary>
		/// Seconds per code, used when the link has no period parameter.
		/// </summary>
		public static int DefaultPeriodTime = 30;

		/// <summary>
		/// Code length, used when the link has no digits parameter.
		/// </summary>
		public static int DefaultDigits = 6;

		private readonly IStorageService storageService;
		private readonly ISoftTokenDbService softTokenDbService;
		private readonly IHomeRealmDbService homeRealmDbService;

		public TokenService(IStorageService storageService, ISoftTokenDbService softTokenDbService, IHomeRealmDbService homeRealmDbService)
		{
			this.storageService = storageService;
			this.softTokenDbService = softTokenDbService;
			this.homeRealmDbService = homeRealmDbService;
		}

		/// <summary>
		/// check valid format code link
		/// </summary>
		/// <param name="result"></param>
		/// <returns></returns>
		protected bool IsValidCode(string result)
		{
			var result1 = false;
			if (!string.IsNullOrWhiteSpace(result))
			{
				result1 = result.StartsWith("otpauth://totp/",
					StringComparison.CurrentCultureIgnoreCase);
			}

			return result1;
		}

		private bool IsNeedToRegisterForPushNotification(string result)
		{
			var result1 = false;
			if (!string.IsNullOrWhiteSpace(result))
			{
				// Checks the raw link text rather than the parsed query, so both substrings must
				// appear somewhere in it.
				result1 = result.Contains("reg=") && result.Contains("hr=");
			}

			return result1;
		}

		private Token FindLocalToken(string username, AccountType accountType, string homeRealm)
		{
			// Only tokens that have a SoftToken row are returned, so a token whose bytes are
			// stored but whose row isn't inserted yet can't match here.
			var tokens = GetTokens();
			Token tokenToDelete = null;
			foreach (var item in tokens)
			{
				if (item.AccountType == AccountType.AuthAnvilOnDemand || item.AccountType == AccountType.AuthAnvilSoftToken)
				{
					if (storageService.Contains(item.ID))
					{
						// Returns the first match on user name, account type and home realm,
						// checked only for the two account types above; null if none.
						if (item.UserName == username && item.AccountType == accountType && item.HomeRealm == homeRealm)
						{
							tokenToDelete = item;
							break;
						}
					}
				}
			}
			return tokenToDelete;
		}

		public List<Token> GetTokens()
		{
			var tokens = new List<Token>();
			var softTokenDBs = softTokenDbService.GetItems<SoftToken>();
			// Rows whose ID has no stored bytes are skipped.
			foreach (var item in softTokenDBs.OrderBy(x => x.position))
			{
				if (storageService.Contains(item.ID))
				{
					var data = storageService.Retrieve(item.ID);
					var token = ObjectSerializerHelper.XmlDeserializeFromBytes<Token>(data);
					//for migration
					if (token.AccountType == AccountType.Unspecified)
					{
						// The derived type is set on the in-memory copy only; the stored bytes are
						// not rewritten.
						token.AccountType = TokenExt.TrySafeExtractAccountType(token);
					}
					tokens.Add(token);
				}
			}
			return tokens;
		}

		/// <summary>
		/// convert url to Token
		/// </summary>
		/// <param name="result"></param>
		/// <returns></returns>
		protected Token ParseToken(string result)
		{
			// Only the label is URL-decoded here; query values are decoded once, by ParseQueryString,
			// so encoded '&', '=', '%' or '+' in them stay part of the value.
			var url = new Uri(result);
			var userOrgName = HttpUtility.UrlDecode(url.AbsolutePath) ?? throw new InvalidOperationException();
			var lastIndex = userOrgName.LastIndexOf(':');
			var newPath = userOrgName.Substring(lastIndex + 1);
			var model = new Token();
			// With no ':' in the label, lastIndex is -1, so the whole path "/alice" is kept and
			// its leading '/' is dropped, giving "alice".
			if (newPath.StartsWith("/", StringComparison.CurrentCultureIgnoreCase))
			{
				model.UserName = newPath.Substring(1, newPath.Length - 1);
			}
			else
			{
				model.UserName = newPath;
			}
			var key = HttpUtility.ParseQueryString(url.Query).Get("secret");
			model.Key = key;
			// Only an issuer parameter triggers the lookup, not the word in the label.
			if (HttpUtility.ParseQueryString(url.Query).Get("issuer") != null)
			{
				var value = HttpUtility.ParseQueryString(url.Query).Get("issuer");
				var img = AccountNameUtils.AuthAnvilOnDemandToPassly(value);
				// Lowercases the mapped issuer and removes all whitespace, so a mapped name "Acme
				// Corp" gives the image key "acmecorp".
				var key2 = Regex.Replace(img.ToLower(), @"\s+", "");
				model.Service = img;
				model.Image = key2;
			}
			else
			{
				model.Image = DefaultIssuerImageName;
			}
			model.ID = Guid.NewGuid().ToString();

			if (HttpUtility.ParseQueryString(url.Query).Get("period") != null)
				model.Time = Int32.Parse(HttpUtility.ParseQueryString(url.Query).Get("period"));
			else
				model.Time = DefaultPeriodTime;

			if (HttpUtility.ParseQueryString(url.Query).Get("digits") != null)
				model.Digits = int.Parse(HttpUtility.ParseQueryString(url.Query).Get("digits"));
			else
				model.Digits = DefaultDigits;

			if (IsNeedToRegisterForPushNotification(result))
			{
				// Either value is null if its key is missing from the query.
				var registrationId = HttpUtility.ParseQueryString(url.Query).Get("reg");
				model.RegistrationId = registrationId;
				var hr = HttpUtility.ParseQueryString(url.Query).Get("hr");
				model.HomeRealm = hr;
			}
			return model;
		}

		public ResponseWrapper<Token, AlertConfig> ScanCode(string result,
			AccountType accountType = AccountType.Unspecified)
		{
			var response = new ResponseWrapper<Token, AlertConfig>();
			// A wrong prefix gives the QR format error, a parse exception "Unable to parse
			// token.", and a save exception "Unable to save token."
			if (IsValidCode(result))
			{
				if (TryParseToken(result, accountType, out var token))
				{
					if (TrySaveToken(token))
					{
						response.SetSuccess(token);
					}
					else
					{
						response.SetFailed(new AlertConfig
						{
							Title = Lang.Error,
							Message = "Unable to save token."
						});
					}
				}
				else
				{
					response.SetFailed(new AlertConfig
					{
						Title = Lang.Error,
						Message = "Unable to parse token."
					});
				}
			}
			else
			{
				response.SetFailed(new AlertConfig
				{
					Title = Lang.Error,
					Message = Lang.QRCodeFormatError
				});
			}

			return response;
		}

		public void DeleteToken(string tokenId)
		{
			// Removes the rows from both database services; the bytes in storageService are not
			// touched.
			softTokenDbService.Delete(tokenId);
			homeRealmDbService.Delete(tokenId);
		}

		public void MarkTokenApproved(string tokenId)
		{
			// Does nothing when no row has this ID; otherwise clears the pending-approval flag
			// that TrySaveToken set.
			var tokenDB = softTokenDbService.Get<SoftToken>(tokenId);
			if (tokenDB != null)
			{
				tokenDB.IsDirty = false;
				softTokenDbService.Update<SoftToken>(tokenDB);
			}
		}

		private bool TryParseToken(string result, AccountType accountType, out Token token)
		{
			token = null;
			try
			{
				token = ParseToken(result);
				token.SetAccountType(accountType);
			}
			catch (Exception error)
			{
				// Exceptions from the Uri constructor or from parsing are logged and reported
				// through the false return.
				Log.LogError(error, error.Message);
			}
			return token != null;
		}

		private bool TrySaveToken(Token token)
		{
			//save to db
			try
			{
				var pushDataStorage = new PushDataStorage(storageService);
				var data = ObjectSerializerHelper.XmlSerializeToByte(token);
				storageService.Store(token.ID, data);
				// This must run before the new row is inserted below; otherwise GetTokens would
				// return the new token and it would match and delete itself.
				Token existTokenToDelete = FindLocalToken(token.UserName, token.AccountType, token.HomeRealm);
				if (existTokenToDelete != null)
				{
					DeleteToken(existTokenToDelete.ID);
				}
				// Counted after any replaced row is deleted: with 3 rows, one of them replaced,
				// the new token gets position 2 and sorts last.
				var tokens = softTokenDbService.GetItems<SoftToken>().Count;
				var softTokenDb = new SoftToken
				{
					ID = token.ID,
					position = tokens,
					IsDirty = token.IsNeedToRegisterForPushNotification
				};
				softTokenDbService.Insert(softTokenDb);

				if (token.IsNeedToRegisterForPushNotification)
				{
					// These fixed keys hold a single value each, so each push-registering scan
					// overwrites the previous token's values.
					storageService.Store("RegistrationId", ObjectSerializerHelper.XmlSerializeToByte(token.RegistrationId));
					storageService.Store("HomeRealm", ObjectSerializerHelper.XmlSerializeToByte(token.HomeRealm));
					pushDataStorage.DirtyTokenId = token.ID;
				}
				return true;
			}
			catch (Exception e)
			{
				Log.LogError(e, e.Message);
				// ScanCode turns this into the "Unable to save token." alert.
				return false;
			}
		}
	}
}
