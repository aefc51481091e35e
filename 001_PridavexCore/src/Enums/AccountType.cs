/*
 * Known account kinds. Unspecified is the default zero value and is resolved from the token image
 * by TokenExt, while Other covers unknown services.
 */
namespace Pridavex.Core.Enums;

public enum AccountType
{
	Unspecified,
	AuthAnvilOnDemand,
	GitHub,
	Amazon,
	Dreamhost,
	Dropbox,
	Drupal,
	Dwolla,
	ElectronicArts,
	Evernote,
	Facebook,
	Gmail,
	GoogleWallet,
	GooglePlus,
	GoogleCloudPlatform,
	GoogleDrive,
	HootSuite,
	Joomla,
	Kickstarter,
	LastPass,
	LogMeIn,
	Mailchimp,
	Meraki,
	Microsoft,
	OneDrive,
	Outlook,
	RackSpace,
	Other,
	AuthAnvilSoftToken
}
