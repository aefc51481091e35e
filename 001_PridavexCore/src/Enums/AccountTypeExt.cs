/*
 * Maps each AccountType except Unspecified to an image base name and a service name, in a table
 * built once in the static constructor. GetDefaultAccountInfo looks a type up and falls back to
 * the Other entry, logging the miss. TokenExt searches the same table by image name. The logger is
 * a static field initialized before the constructor body runs. So the first use of this class also
 * creates the shared CoreLoggerFactory, which needs IAppFiles resolvable.
 */
using Pridavex.Core.Diagnostics;
using Pridavex.Core.Resources;
using Microsoft.Extensions.Logging;

namespace Pridavex.Core.Enums;

public static class AccountTypeExt
{
	/// <summary>
	/// Read-only pair of an image name without extension, which is matched against token images,
	/// and a display service name.
	/// </summary>
	public struct AccountInfo
	{
		public string ImageName { get; }
		public string ServiceName { get; }

		public AccountInfo(string imageName, string serviceName)
		{
			ImageName = imageName;
			ServiceName = serviceName;
		}
	}

	/// <summary>
	/// Filled once in the static constructor and shared by every lookup. Its image names are all
	/// distinct, so a reverse search by image name finds at most one entry.
	/// </summary>
	public static Dictionary<AccountType, AccountInfo> AccountsDict { get; }

	public static AccountInfo GetDefaultAccountInfo(this AccountType type)
	{
		if (AccountsDict.TryGetValue(type, out var value))
		{
			return value;
		}

		// Only Unspecified, or a cast value outside the enum, reaches here, since every other
		// member has an entry; e.g. Unspecified returns the "other" image with the Other service
		// name.
		Log.LogInformation("Unable to get value from {value}. Type:{type}", nameof(AccountsDict), type.ToString());

		return AccountsDict[AccountType.Other];
	}

	#region Private members

	private static readonly ILogger Log = CoreLoggerFactory.Default.CreateLogger(nameof(AccountTypeExt));

	#endregion

	static AccountTypeExt()
	{
		var dict = new Dictionary<AccountType, AccountInfo>
		{
			{AccountType.AuthAnvilOnDemand, new AccountInfo("passly", ServiceNames.AuthAnvilOnDemand)},
			{AccountType.GitHub, new AccountInfo("github", ServiceNames.GitHub)},
			{AccountType.Amazon, new AccountInfo("amazon", ServiceNames.Amazon)},
			{AccountType.Dreamhost, new AccountInfo("dreamhost", ServiceNames.Dreamhost)},
			{AccountType.Dropbox, new AccountInfo("dropbox", ServiceNames.Dropbox)},
			{AccountType.Drupal, new AccountInfo("drupal", ServiceNames.Drupal)},
			{AccountType.Dwolla, new AccountInfo("dwolla", ServiceNames.Dwolla)},
			{AccountType.ElectronicArts, new AccountInfo("electronicarts", ServiceNames.ElectronicArts)},
			{AccountType.Evernote, new AccountInfo("evernote", ServiceNames.Evernote)},
			{AccountType.Facebook, new AccountInfo("facebook", ServiceNames.Facebook)},
			{AccountType.Gmail, new AccountInfo("gmail", ServiceNames.Gmail)},
			{AccountType.GoogleWallet, new AccountInfo("googlewallet", ServiceNames.GoogleWallet)},
			{AccountType.GooglePlus, new AccountInfo("google", ServiceNames.GooglePlus)},
			{AccountType.GoogleCloudPlatform, new AccountInfo("googlecloudplatform", ServiceNames.GoogleCloudPlatform)},
			{AccountType.GoogleDrive, new AccountInfo("googledrive", ServiceNames.GoogleDrive)},
			{AccountType.HootSuite, new AccountInfo("hootsuite", ServiceNames.HootSuite)},
			{AccountType.Joomla, new AccountInfo("joomla", ServiceNames.Joomla)},
			{AccountType.Kickstarter, new AccountInfo("kickstarter", ServiceNames.Kickstarter)},
			{AccountType.LastPass, new AccountInfo("lastpass", ServiceNames.LastPass)},
			{AccountType.LogMeIn, new AccountInfo("logmein", ServiceNames.LogMeIn)},
			{AccountType.Mailchimp, new AccountInfo("mailchimp", ServiceNames.Mailchimp)},
			{AccountType.Meraki, new AccountInfo("meraki", ServiceNames.Meraki)},
			{AccountType.Microsoft, new AccountInfo("microsoft", ServiceNames.Microsoft)},
			{AccountType.OneDrive, new AccountInfo("onedrive", ServiceNames.OneDrive)},
			{AccountType.Outlook, new AccountInfo("outlook", ServiceNames.Outlook)},
			{AccountType.RackSpace, new AccountInfo("rackspace", ServiceNames.RackSpace)},
			{AccountType.Other, new AccountInfo("other", ServiceNames.Other)},
			{AccountType.AuthAnvilSoftToken, new AccountInfo("authanvilsofttoken", ServiceNames.AuthAnvilSoftToken)}
		};

		AccountsDict = dict;
	}
}
