/*
 * Lists the account types a user can add and opens the add-account screen for the chosen one.
 * Initialize fills Source with a fixed, ordered set of rows. Each row takes its title and icon
 * from the type's default account info. SelectCommand wraps the picked type in an AccountModel and
 * passes it on in an AddAccountParameter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Pridavex.Core.Enums;
using Pridavex.Core.Resources;
using Pridavex.Core.ViewModels.AddAccount;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Pridavex.Core.ViewModels;

/// <summary>
/// Copies the service name and image name from GetDefaultAccountInfo once, at construction. Setting
/// AccountType later does not refresh Title or IconPath.
/// </summary>
public class AccountListItem
{
    public AccountListItem(AccountType accountType)
    {
        AccountType = accountType;

        var accountInfo = accountType.GetDefaultAccountInfo();
        Title = accountInfo.ServiceName;
        IconPath = accountInfo.ImageName;
    }

    public AccountType AccountType { set; get; }
    public string Title { get; set; }
    public string IconPath { get; set; }
}

public class SelectAccountTypeViewModel : BaseViewModel<DefaultViewModelParameter>
{
    /// <summary>
    /// Set from the localized resource when the view model is built. Its setter raises no change
    /// notification.
    /// </summary>
    public string TopLabelString { get; set; } = Lang.SelectAccountTypeFromList;

    private IMvxCommand selectCommand;
    private MvxObservableCollection<AccountListItem> source;

    public SelectAccountTypeViewModel()
    {
        DisplayTitle = Lang.SelectAccount;
    }

    public MvxObservableCollection<AccountListItem> Source
    {
        get => source;
        set => SetProperty(ref source, value);
    }

    /// <summary>
    /// Created on first read. Only the item's AccountType goes into the new AccountModel; Title and
    /// IconPath are not passed on.
    /// </summary>
    public IMvxCommand SelectCommand => selectCommand ??= new MvxAsyncCommand<AccountListItem>(async item =>
    {
        var parameter = new AddAccountViewModel.AddAccountParameter
        {
            AccountModel = new AccountModel(item.AccountType)
        };

        await NavigationService.Navigate<AddAccountViewModel, AddAccountViewModel.AddAccountParameter>(parameter);
    });

    public override Task Initialize()
    {
        // Fills Source before calling the base, so the list exists before base initialization
        // runs.
        Init();

        return base.Initialize();
    }

    private void Init()
    {
        // The order here is the display order: the two AuthAnvil types and GitHub come first and
        // Other comes last. A new type appears only if it is added here.
        var items = new List<AccountListItem>()
        {
            new AccountListItem(AccountType.AuthAnvilOnDemand),
            new AccountListItem(AccountType.AuthAnvilSoftToken),
            new AccountListItem(AccountType.GitHub),
            new AccountListItem(AccountType.Amazon),
            new AccountListItem(AccountType.Dreamhost),
            new AccountListItem(AccountType.Dropbox),
            new AccountListItem(AccountType.Drupal),
            new AccountListItem(AccountType.Dwolla),
            new AccountListItem(AccountType.ElectronicArts),
            new AccountListItem(AccountType.Evernote),
            new AccountListItem(AccountType.Facebook),
            new AccountListItem(AccountType.Gmail),
            new AccountListItem(AccountType.GoogleWallet),
            new AccountListItem(AccountType.GooglePlus),
            new AccountListItem(AccountType.GoogleCloudPlatform),
            new AccountListItem(AccountType.GoogleDrive),
            new AccountListItem(AccountType.HootSuite),
            new AccountListItem(AccountType.Joomla),
            new AccountListItem(AccountType.Kickstarter),
            new AccountListItem(AccountType.LastPass),
            new AccountListItem(AccountType.LogMeIn),
            new AccountListItem(AccountType.Mailchimp),
            new AccountListItem(AccountType.Meraki),
            new AccountListItem(AccountType.Microsoft),
            new AccountListItem(AccountType.OneDrive),
            new AccountListItem(AccountType.Outlook),
            new AccountListItem(AccountType.RackSpace),
            new AccountListItem(AccountType.Other)
        };

        // Replaces the whole collection through SetProperty, so bindings see a single property
        // change.
        Source = new MvxObservableCollection<AccountListItem>(items);
    }
}
