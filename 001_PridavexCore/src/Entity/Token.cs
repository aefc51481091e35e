/*
 * Token describes one account entry with its secret, code settings and push registration. TokenExt
 * sets its AccountType, deriving it from the image file name when Unspecified is given.
 */
using Pridavex.Core.Enums;

namespace Pridavex.Core.Entity;

public class Token
{
	public string? UserName { get; set; }
	public string? Service { get; set; }
	public string? Image { get; set; }
	public string? Key { get; set; }
	public string? ID { get; set; }
	public string? HomeRealm { get; set; }
	public int Digits { get; set; }
	public int Time { get; set; }
	public int AndroidImageId { get; set; }
	public bool IsChecked { get; set; }
	public long UniqueAndroidId { get; set; }
	public string? ImagePathWin { get; set; }
	public long Counter { get; set; } // HOTP
	public string? RegistrationId { get; set; }
	public AccountType AccountType { get; set; }
	/// <summary>
	/// True only when both the registration id and the home realm are non-empty.
	/// </summary>
	public bool IsNeedToRegisterForPushNotification => !string.IsNullOrEmpty(RegistrationId) && !string.IsNullOrEmpty(HomeRealm);
}

public static class TokenExt
{
	public static void SetAccountType(this Token token, AccountType accountType)
	{
		token.AccountType = accountType == AccountType.Unspecified ? TrySafeExtractAccountType(token) : accountType;
	}

	public static AccountType TrySafeExtractAccountType(Token token)
	{
		try
		{
			var imgName = Path.GetFileNameWithoutExtension(token.Image);
			var firstAccount = AccountTypeExt.AccountsDict.FirstOrDefault(x => x.Value.ImageName == imgName);

			// When no image name matches, FirstOrDefault returns a default pair whose key is
			// Unspecified, which maps to Other; e.g. "icons/github.png" gives GitHub.
			return firstAccount.Key == AccountType.Unspecified ? AccountType.Other : firstAccount.Key;
		}
		catch (Exception)
		{
			return AccountType.Other;
		}
	}
}
