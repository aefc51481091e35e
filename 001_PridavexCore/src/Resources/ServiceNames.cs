namespace Pridavex.Core.Resources;

/// <summary>
/// Display name of each account type, also used as the otpauth issuer of manually added accounts.
/// Mapped to its issuer name, lower-cased and with whitespace removed, each value gives the type's
/// image name.
/// </summary>
public static class ServiceNames
{
	public const string AuthAnvilOnDemand = "AuthAnvil On Demand";
	public const string GitHub = "GitHub";
	public const string Amazon = "Amazon";
	public const string Dreamhost = "DreamHost";
	public const string Dropbox = "Dropbox";
	public const string Drupal = "Drupal";
	public const string Dwolla = "Dwolla";
	public const string ElectronicArts = "Electronic Arts";
	public const string Evernote = "Evernote";
	public const string Facebook = "Facebook";
	public const string Gmail = "Gmail";
	public const string GoogleWallet = "Google Wallet";
	public const string GooglePlus = "Google";
	public const string GoogleCloudPlatform = "Google Cloud Platform";
	public const string GoogleDrive = "Google Drive";
	public const string HootSuite = "HootSuite";
	public const string Joomla = "Joomla";
	public const string Kickstarter = "Kickstarter";
	public const string LastPass = "LastPass";
	public const string LogMeIn = "LogMeIn";
	public const string Mailchimp = "Mailchimp";
	public const string Meraki = "Meraki";
	public const string Microsoft = "Microsoft";
	public const string OneDrive = "OneDrive";
	public const string Outlook = "Outlook";
	public const string RackSpace = "Rackspace";
	public const string Other = "Other";
	public const string AuthAnvilSoftToken = "AuthAnvil SoftToken";
}
